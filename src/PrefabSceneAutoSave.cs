using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class PrefabSceneAutoSave : MonoBehaviour {

#if UNITY_EDITOR
    void OnEnable()
    {
		Debug.LogWarning("Prefab editing session has begun, and will be auto-saved when 'Save World' is clicked.  If you exit it via an alternate means (like closing Unity), you run the risk of a lost prefab edit.");
	}
#endif
}
