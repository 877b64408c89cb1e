/*
 * Fades the alpha of UI elements or mesh renderer materials under this object. It remembers each
 * target's original colour and scales that colour's alpha by an eased value. BeginFade snapshots
 * the targets for the current Mode through RefreshElements. Update then advances the eased alpha
 * after an optional delay and fires the OnComplete callback once when the duration is reached.
 * RestoreOriginalMaterialColours writes the originals back on destroy and before each new fade,
 * while DropOriginalMaterialColours forgets them so the faded colours remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZALVATIA;

public class UIFader : MonoBehaviour {
	/// <summary>
	/// UI collects every supported component in children, inactive ones included. UISingle takes
	/// only those on this object plus renderers under its UI3DScaler. MeshRenderer takes every mesh
	/// renderer in children.
	/// </summary>
	public enum Mode {
		UI,
		UISingle,
		MeshRenderer
	};

	private Mode mode = Mode.UI;
	private float duration = 1.0f;
	private float end = 1.0f;
	private float start = 0.0f;
	private float delay = 0.0f;
	private float timer = 0.0f;
	/// <summary>
	/// The alpha last applied. Update only reapplies colours when the eased value differs from it.
	/// </summary>
	private float alpha = 0.0f;
	private EaseValue easeValue = new EaseValue();
	private Action onComplete;
	private bool onCompleteFired = false;
	/// <summary>
	/// Each target maps to its colour at snapshot time. ApplyAlpha always starts from these, so
	/// repeated frames don't compound the fade.
	/// </summary>
	private Dictionary<UIBorder, Color> borders = new Dictionary<UIBorder, Color>();
	private Dictionary<UIImage, Color> images = new Dictionary<UIImage, Color>();
	private Dictionary<UITextBlock, Color> textBlocks = new Dictionary<UITextBlock, Color>();
	private Dictionary<UISystemText, Color> systemTexts = new Dictionary<UISystemText, Color>();
	private Dictionary<MeshRenderer, List<Color>> meshRenderers = new Dictionary<MeshRenderer, List<Color>>();
	
	void OnDestroy() {
		RestoreOriginalMaterialColours();
	}
	
	public void SetMode(Mode mode) {
		this.mode = mode;
	}
	
	public void OnComplete(System.Action action) {
		onComplete = action;
	}

	/// <summary>
	/// Example: start 0, end 1, duration 0.5 moves the factor from 0 to 1 over half a second after
	/// the delay. A target whose original alpha is 0.8 ends at 0.8 × 1 = 0.8.
	/// </summary>
	public void BeginFade(EasingFunctions.EaseType type, float start, float end, float duration, float delay = 0.0f) {
		// Mode must already be set by SetMode, because the targets are collected here.
		RefreshElements();
		this.start = start;
		this.end = end;
		this.duration = duration;
		this.delay = delay;
		timer = 0.0f;
		onCompleteFired = false;
		easeValue.SetType(type);
		// The start value is applied at once, so a fade-in target is invisible before the first
		// Update.
		alpha = CalculateAlpha(timer);
		ApplyAlpha();
	}
	
	public bool IsFadingOut() {
		// Reports the direction of the last BeginFade, not whether a fade is still running.
		return end <= 0.0f;
	}

	float CalculateAlpha(float time) {
		// Uses the usual easing arguments: elapsed time, start value, total change (end - start)
		// and duration.
		return easeValue.Calculate(timer, start, end - start, duration);
	}

	void Update() {
		// Alpha comes from the timer before this frame's advance. The value for the final timer is
		// applied in the next Update, after OnComplete has already fired.
		var newAlpha = CalculateAlpha(timer);
		if (newAlpha != alpha) {
			alpha = newAlpha;
			ApplyAlpha();
		}

		if (delay > 0.0f) {
			delay = Mathf.Max(0f, (delay - Time.deltaTime));
		} else {
			timer += Time.deltaTime;
			// The timer clamps at duration and Update keeps running. Once the value stops
			// changing, ApplyAlpha is no longer called.
			if (timer >= duration) {
				timer = duration;
				if (!onCompleteFired) {
					onCompleteFired = true;
					if (onComplete != null) {
						onComplete();
					}
				}
			}
		}
	}

	void RefreshElements() {
		// Restoring first means a fade begun mid-fade snapshots the original colours, not partly
		// faded ones.
		RestoreOriginalMaterialColours();
		borders.Clear();
		images.Clear();
		textBlocks.Clear();
		systemTexts.Clear();
		meshRenderers.Clear();

		switch (mode) {
			case Mode.UI:
			{
				var borders = GetComponentsInChildren<UIBorder>(true);
				for (int a = 0; a < borders.Length; a++) {
					if (!this.borders.ContainsKey(borders[a])) {
						this.borders.Add(borders[a], borders[a].VertexColour);
					}
				}
				var images = GetComponentsInChildren<UIImage>(true);
				for (int a = 0; a < images.Length; a++) {
					if (!this.images.ContainsKey(images[a])) {
						this.images.Add(images[a], images[a].VertexColour);
					}
				}
				var textBlocks = GetComponentsInChildren<UITextBlock>(true);
				for (int a = 0; a < textBlocks.Length; a++) {
					if (!this.textBlocks.ContainsKey(textBlocks[a])) {
						this.textBlocks.Add(textBlocks[a], textBlocks[a].FontColour);
					}
				}
				var systemTexts = GetComponentsInChildren<UISystemText>(true);
				for (int a = 0; a < systemTexts.Length; a++) {
					if (!this.systemTexts.ContainsKey(systemTexts[a])) {
						this.systemTexts.Add(systemTexts[a], systemTexts[a].FontColour);
					}
				}
				var scalers = GetComponentsInChildren<UI3DScaler>(true);
				for (int a = 0; a < scalers.Length; a++) {
					var renderers = scalers[a].GetComponentsInChildren<MeshRenderer>(true);
					for (int b = 0; b < renderers.Length; b++) {
						if (!meshRenderers.ContainsKey(renderers[b])) {
							var materialColours = new List<Color>();
							// Reading Renderer.materials gives this renderer its own material
							// instances, so colour writes don't touch shared materials.
							for (int c = 0; c < renderers[b].materials.Length; c++) {
								materialColours.Add(GetMaterialColour(renderers[b].materials[c]));
							}
							this.meshRenderers.Add(renderers[b], materialColours);
						}
					}
				}
			}
			break;
			
			case Mode.UISingle:
			{
				// Add without ContainsKey is fine here because the dictionaries were just cleared
				// and each component type is taken once.
				var border = GetComponent<UIBorder>();
				if (border) {
					borders.Add(border, border.VertexColour);
				}
				var image = GetComponent<UIImage>();
				if (image) {
					images.Add(image, image.VertexColour);
				}
				var textBlock = GetComponent<UITextBlock>();
				if (textBlock) {
					textBlocks.Add(textBlock, textBlock.FontColour);
				}
				var systemText = GetComponent<UISystemText>();
				if (systemText) {
					systemTexts.Add(systemText, systemText.FontColour);
				}
				var scaler = GetComponent<UI3DScaler>();
				if (scaler != null) {
					var renderers = scaler.GetComponentsInChildren<MeshRenderer>(true);
					for (int a = 0; a < renderers.Length; a++) {
						if (!meshRenderers.ContainsKey(renderers[a])) {
							var materialColours = new List<Color>();
							for (int b = 0; b < renderers[a].materials.Length; b++) {
								materialColours.Add(GetMaterialColour(renderers[a].materials[b]));
							}
							meshRenderers.Add(renderers[a], materialColours);
						}
					}
				}
			}
			break;
			
			case Mode.MeshRenderer:
			{
				var renderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
				for (int a = 0; a < renderers.Length; a++) {
					if (!meshRenderers.ContainsKey(renderers[a])) {
						var materialColours = new List<Color>();
						for (int b = 0; b < renderers[a].materials.Length; b++) {
							materialColours.Add(GetMaterialColour(renderers[a].materials[b]));
						}
						meshRenderers.Add(renderers[a], materialColours);
					}
				}
			}
			break;
		}
	}
	
	void ApplyAlpha() {
		// Border
		foreach (var item in borders) {
			var colour = item.Value;
			colour.a *= alpha;
			item.Key.VertexColour = colour;
		}
		
		// Image
		foreach (var item in images) {
			var colour = item.Value;
			colour.a *= alpha;
			item.Key.VertexColour = colour;
		}
		
		// TextBlock
		foreach (var item in textBlocks) {
			var colour = item.Value;
			colour.a *= alpha;
			item.Key.FontColour = colour;
		}
		
		// SystemText
		foreach (var item in systemTexts) {
			var colour = item.Value;
			colour.a *= alpha;
			item.Key.FontColour = colour;
		}
		
		// MeshRenderer
		foreach (var item in meshRenderers) {
			for (int a = 0; a < item.Key.materials.Length; a++) {
				// Materials added after the snapshot have no stored colour and are left untouched.
				if (a < item.Value.Count) {
					var colour = item.Value[a];
					colour.a *= alpha;
					SetMaterialColour(item.Key.materials[a], colour);
				}
			}
		}
	}
	
	Color GetMaterialColour(Material material) {
		var colour = Color.white;
		// _Color is preferred and _TintColor is the fallback. With neither, white is stored and
		// SetMaterialColour writes nothing.
		if (material.HasProperty("_Color")) {
			colour = material.color;
		} else if (material.HasProperty("_TintColor")) { // particles
			colour = material.GetColor("_TintColor");
		}
		return colour;
	}
	
	void SetMaterialColour(Material material, Color colour) {
		if (material.HasProperty("_Color")) {
			material.color = colour;
		} else if (material.HasProperty("_TintColor")) { // particles
			material.SetColor("_TintColor", colour);
		}
	}
	
	public void RestoreOriginalMaterialColours() {
		foreach (var item in images) {
			// Unity's null check skips targets destroyed since the snapshot.
			if (item.Key != null) {
				item.Key.VertexColour = item.Value;
			}
		}
		foreach (var item in borders) {
			if (item.Key != null) {
				item.Key.VertexColour = item.Value;
			}
		}
		foreach (var item in textBlocks) {
			if (item.Key != null) {
				item.Key.FontColour = item.Value;
			}
		}
		foreach (var item in systemTexts) {
			if (item.Key != null) {
				item.Key.FontColour = item.Value;
			}
		}
		foreach (var item in meshRenderers) {
			if (item.Key != null) {
				for (int a = 0; a < item.Key.materials.Length; a++) {
					if (a < item.Value.Count) {
						SetMaterialColour(item.Key.materials[a], item.Value[a]);
					}
				}
			}
		}
		images.Clear();
		borders.Clear();
		textBlocks.Clear();
		systemTexts.Clear();
		meshRenderers.Clear();
	}

	/// <summary>
	/// After this, neither OnDestroy nor the next BeginFade reverts the current faded colours.
	/// </summary>
	public void DropOriginalMaterialColours() {
		images.Clear();
		borders.Clear();
		textBlocks.Clear();
		systemTexts.Clear();
		meshRenderers.Clear();
	}
}
