/*
 * Each LateUpdate raises the tint alpha by fadeSpeed per second and grows the scale by deltaSize
 * per second. Both go to the renderer's _TintColor and to localScale. With loop set, alpha leaving
 * 0..1 restarts from startAlphaValue at unit scale; without it, alpha keeps going past the range.
 */
using UnityEngine;

public sealed class MaterialAlphaFade : MonoBehaviour
{
	public float fadeSpeed = 1f;
	public float startAlphaValue = 0.5f;
	public bool loop;
	public Color myColor = Color.white;
	private Color privateColour;
	private float privateStartAlphaValue = 1f;
	public float startSize = 1f;
	public Vector3 deltaSize = new Vector3(0,0,0);
	private Vector3 privateStartSize;
	private Transform thisTransform;
	private void OnEnable()
	{
		this.privateStartAlphaValue = this.startAlphaValue;
		this.privateStartSize = new Vector3(1f,1f,1f);
		this.thisTransform = base.transform;
	}
	private void LateUpdate()
	{
		this.privateStartAlphaValue += UnityEngine.Time.deltaTime * this.fadeSpeed;
		this.privateStartSize += UnityEngine.Time.deltaTime * this.deltaSize;
		if (this.privateStartAlphaValue < 0f || this.privateStartAlphaValue > 1f)
		{
			if (this.loop)
			{
				// Calling OnEnable again restores the start alpha and unit scale, which starts a
				// new cycle.
				this.OnEnable();
			}
		}
		this.privateColour = new Color(this.myColor.r, this.myColor.g, this.myColor.b, this.privateStartAlphaValue);
		// Renderer.material gives this renderer its own material instance, so other objects
		// sharing the material are not tinted.
		base.GetComponent<Renderer>().material.SetColor("_TintColor", this.privateColour);
		this.thisTransform.localScale = this.privateStartSize;
	}
}
