/*
 * On Start, caches its UIRoot and the first Camera on itself or its children, then deactivates its
 * GameObject; both accessors return null until Start runs.
 */
using UnityEngine;


public class UIGameRoot : MonoSingleton<UIGameRoot> {
  private UIRoot uiRoot;
  private Camera uiCamera;
  
  public UIRoot UIRoot() {
    return this.uiRoot;
  }

  public Camera UICamera() {
    return this.uiCamera;
  }

  // Use this for initialization
  void Start() {
    this.uiRoot = GetComponent<UIRoot>();
    this.uiCamera = GetComponentInChildren<Camera>();


    UIGameRoot p = MonoSingleton<UIGameRoot>.Instance;

    this.gameObject.SetActive(false);
  }
}
