using UnityEngine;

public class UIMechController : MonoBehaviour
{
	protected static int animVAR_Roar = Animator.StringToHash("Roar");
	protected static int animVAR_Taunt = Animator.StringToHash("Taunt");

	private bool playRoar = true;
	private float animDelay;
	private bool setAnimController = false;

	private UIElement ownerUIElement;
	private Renderer[] myRenderers;

	void Awake()
	{
		// Outside the menu scene this component stays disabled.
		if(!MonoSingleton<MenuController>.ValidInstance(false))	//-- Force behaviour not to be operational if there is no valid MenuController
			enabled = false;
	}
	
	void Update()
	{
		Animator a = GetComponentInChildren<Animator>();

		if(!setAnimController && a != null)
		{
			// The first trigger fires 2 to 5 seconds after the Animator is found. After that, Roar
			// and Taunt alternate every 5 to 15 seconds.
			animDelay = ZALVATIA.Rand.RandomFloat(2.0f, 5.0f);
			setAnimController = true;

			RuntimeAnimatorController rac = MonoSingletonAuto<GameAssetManager>.Instance.AnimController("MECH_BOSS_UI");

			if (rac!=null && a != null)
			{
				a.runtimeAnimatorController = rac;
			}
		}

		if(a == null)
		{
			// With no Animator yet, nothing is triggered; the controller and first delay are
			// set once one appears.
			animDelay = 0.0f;
			return;
		}
		animDelay -= Time.deltaTime;
		if(animDelay <= 0.0f) {
			if(playRoar == true) {
				a.SetTrigger(animVAR_Roar);
			} else {
				a.SetTrigger(animVAR_Taunt);
			}
			playRoar = !playRoar;
			animDelay = ZALVATIA.Rand.RandomFloat(5.0f, 15.0f);
		}
		
		if(this.ownerUIElement == null) {
			this.ownerUIElement = GetComponentInParent<UIElement>();
		}
		if(this.ownerUIElement != null) {
			bool IS_ELEMENT_VISIBLE = this.ownerUIElement.Visibility == UIElement.VisibilityType.Visible;
			if(myRenderers == null) {
				myRenderers = GetComponentsInChildren<Renderer>(true);
			}
			foreach(Renderer renderer in myRenderers) {
				// Renderers follow the owning UI element's visibility, because 3D models are not
				// hidden along with their UI element.
				renderer.enabled = IS_ELEMENT_VISIBLE;
			}
		}
	}
}
