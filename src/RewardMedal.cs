/*
 * Start points the BillBoard at the main camera. Init writes the value into the first text block
 * and starts a 1.1 second life. Update counts that life down and returns the object to the pool
 * when it ends.
 */
using UnityEngine;
using ZALVATIA;

public class RewardMedal : MonoBehaviour {

	private Vector3 velocity;	
	private float scaleDuration = 0.25f;
	private float scale;
	private float scaleTime;
	private float lifeTime;

	EaseValue easeScale;

	// Use this for initialization
	public void Start () {
		BillBoard billBoard = GetComponent<BillBoard>();
		if (billBoard != null){
			billBoard.m_Camera = CameraManager.GetMainCamera();
		}
	}
	
	public void Init (Vector3 vel, int value){
		velocity = vel;
		scale = 1.0f;
		scaleTime = 0.0f;
		// Init must run on every reuse from the pool, because only it restores lifeTime.
		lifeTime = 1.1f;
		easeScale = new EaseValue(EasingFunctions.EaseType.ElasticEaseIn);
		
		UITextBlockCustom[] textBlocks = gameObject.GetComponentsInChildren<UITextBlockCustom>(true);
		if (textBlocks.Length > 0){
			textBlocks[0].Text = value.ToString();
			textBlocks[0].ForceUpdate();
		}
	}

	// Update is called once per frame
	public void Update () {
		lifeTime -= Time.deltaTime;
		if (lifeTime <= 0.0f) {
			ZALVATIA.SceneManager.ObjectPools.Destroy(gameObject);
		}
	}
}
