/*
 * Each frame, reads the Animator's current layer-0 state and drives each listed target from it.
 * For Anim entries, the target is switched on or off depending on whether the state's hash
 * matches. For Curve entries, an Animator float parameter scrubs a frozen Animation clip on the
 * target. Start must hash every controlSourceName before the first Update compares against it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class VFXBehaviourController {
	
	public enum ControlSourceType {
		Anim,
		Curve
	}
	public GameObject controlTarget;
	public string controlSourceName;
	/// <summary>
	/// Filled in Start from controlSourceName, so any serialized value is overwritten.
	/// </summary>
	public int controlSourceNameHash;
	/// <summary>
	/// When true, the target is active only while the named state plays; when false, it is active
	/// only while it does not.
	/// </summary>
	public bool activeOnAnim;
	public ControlSourceType controlSourceType;
}
public class AnimVFXController : MonoBehaviour {
	
	public Animator anim;
	public List<VFXBehaviourController> controllers = new List<VFXBehaviourController>();
	
	public string animName = string.Empty;
	
	void Start () {
		
		foreach(VFXBehaviourController vfxControl in controllers) {
			vfxControl.controlSourceNameHash = Animator.StringToHash(vfxControl.controlSourceName);
		}
	}
	
	// Update is called once per frame
	void Update () {
		CheckForTrigger();
	}
	
	void CheckForTrigger() {
		AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);

		animName = (stateInfo.nameHash).ToString();


		foreach(VFXBehaviourController vfxBehaviourController in controllers) {
			if(vfxBehaviourController.controlSourceType == VFXBehaviourController.ControlSourceType.Anim) {
				// Equality of two bools acts as XNOR: activeOnAnim false with no match gives true,
				// so the target is shown.
				bool panelState = (stateInfo.nameHash == vfxBehaviourController.controlSourceNameHash);
				vfxBehaviourController.controlTarget.SetActive(vfxBehaviourController.activeOnAnim == panelState);
			}
			
			if(vfxBehaviourController.controlSourceType == VFXBehaviourController.ControlSourceType.Curve) {
				// The float is used as a fraction of clip length: 0.5 on a 4-second clip sets time
				// to 2.
				float curve = anim.GetFloat(vfxBehaviourController.controlSourceNameHash);
				
				Animation cameraAnim = vfxBehaviourController.controlTarget.GetComponent<Animation>();
				if(cameraAnim) {
					string clipName = cameraAnim.GetComponent<Animation>().clip.name;
					cameraAnim[clipName].enabled = true;
					cameraAnim[clipName].weight = 1f;
					cameraAnim[clipName].time = 2.45f;
					// Zero speed freezes the clip so only the time set here moves it.
					cameraAnim[clipName].speed = 0;
					
					cameraAnim[clipName].time = cameraAnim[clipName].length * curve;
				}
			}
		}

	}
}
