/*
 * Removes this object's UIElement from its parent once the countdown set through Delay reaches
 * zero, checked every frame.
 */
using UnityEngine;

public class UIDestroyWhenActive : MonoBehaviour {
	private float delay = 0.0f;

	void Update() {
		delay = Mathf.Max(0.0f, (delay - Time.deltaTime));
		if (delay == 0.0f) {
			var element = GetComponent<UIElement>();
			if (element != null) {
				element.Parent.DestroyChild(element);
			}
		}
	}
	
	public float Delay {
		set {
			delay = value;
		}
	}
}
