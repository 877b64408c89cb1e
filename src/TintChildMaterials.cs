using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class TintChildMaterials : MonoBehaviour
{
  private float              flashTimer      = 0;
  private float              startFlashTimer = 0;
  private Color              flashColor;
  
  private List<Material>     childMaterials  = new List<Material>();
  
  private int                flashPropID     = -1;
  /// <summary>
  /// The static fields below are shared by every instance. updateFrame makes the shared pulse
  /// advance only once per frame, however many instances update.
  /// </summary>
  private static int         updateFrame     = 0;
  
  private static float       highlightPulse        = 0;
  private static float       highlightDelayTimer   = 0;
  private static float       highlightPulseRate    = 360f; // degrees per second
  private static float       highlightPulseMax     = 540f; // stop pulsing after pulseMax degrees (if no one pulls the trigger)
  private static float       highlightDelay        = 1.5f; // pause in seconds between pulses
  private        Color       highlightColor        = Color.red;


  private static float       durationSinceHit = 0;

  
  private        string[]    shaderKeywordsOn     = new string[]{"FLASH_ON"};
  private        string[]    shaderKeywordsOff    = new string[]{};
  
  public bool                isActiveTarget       = false;
  
  //-------------------------------------------------------
  void OnEnable()
  { 
    flashPropID = Shader.PropertyToID("_FlashColor");
  }

  public void UpdateChildMaterials()
  {
    childMaterials.Clear();

    // Get all renderers
    Renderer[] renderers = base.gameObject.GetComponentsInChildren<Renderer>(true);

    foreach (Renderer renderer in renderers)
    {
      for (int i = 0, count = renderer.sharedMaterials.Length; i < count; ++i)
      {    
        // Does this shader use our flashColor property?
        // This way we only affect layers we intend to
        if (renderer.sharedMaterials[i].HasProperty(flashPropID))
        {
          // Add instanced material to list
          childMaterials.Add(renderer.materials[i]);
        }
      }
    }
  }

  //-------------------------------------------------------
  void Update()
  {
    if (updateFrame != Time.frameCount)
    {
      updateFrame = Time.frameCount;
      if (highlightDelayTimer > 0f)
      {
        // reset the timer, and keep it zeroed until the delay is done, then initiate the pulsing
        highlightPulse = 0f;
        // While the delay runs, the pulse stays at 0. After 1.5 s it starts climbing again at 360°
        // per second.
        highlightDelayTimer = Mathf.Max(highlightDelayTimer - Time.deltaTime, 0f);
      }
      
      if (highlightDelayTimer <= 0f)
      {
        highlightPulse += highlightPulseRate * Time.deltaTime;
      }

      // 540° is three half-sine humps, so one burst lasts 1.5 s and is followed by a 1.5 s pause.
      if (highlightPulse >= highlightPulseMax)
      {
        // turn off the highlight pulsing, start the delay to reset it
        highlightDelayTimer = highlightDelay;
      }
      
      // A single shared timer, so a hit on any instance delays the highlight on all of them.
      durationSinceHit += Time.deltaTime;
    }

    // compute the alpha of the highlight pulse
    bool  flash     = false;
    Color tintColor = Color.black;
    
    // The highlight needs the active-target flag and 3 s since the last hit. When it shows, it
    // replaces any damage flash for that frame.
    if (highlightPulse <= highlightPulseMax && isActiveTarget && durationSinceHit > 3f)
    {
      // Alpha goes 0 → 0.5 → 0 every 180°: at 90° it is 0.5, at 180° it is 0.
      highlightColor.a = Mathf.Abs(Mathf.Sin(highlightPulse * Mathf.Deg2Rad)) * 0.5f;
      tintColor        = highlightColor;
      flash            = true;
    }
    else
    {
      // compute the alpha of the flash pulse, this is used for projectile damage flash, separate s.t. we might have both.
      if (flashTimer > 0)
      {
        // Fades linearly from 1 to 0 over the flash: halfway through 0.15 s, alpha is 0.5.
        flashColor.a = Mathf.Clamp(flashTimer / startFlashTimer, 0,1);
        tintColor = flashColor;
        flashTimer -= Time.deltaTime;
      }
      
      flash = (flashTimer > 0);
    }

    // Keywords are written every frame, so FLASH_ON is cleared once neither the highlight nor the
    // flash is active.
    SetTintKeywords(flash);
      
    if (flash)
    {
      Tint(tintColor);
    }

  }
  
  private void ResetHighlighting()
  {
    durationSinceHit      = 0;
    highlightDelayTimer   = 0;
    highlightPulse        = 0;
  }

  //-------------------------------------------------------
  public void FlashMe(Color _flashColor)
  {
    ResetHighlighting(); // when we get explosion damage, reset highlighting effect
    float flashDuration = 0.15f;
    // A hit during a running flash does not restart the timer or change its colour.
    if (flashTimer <= 0)
    {
      startFlashTimer = flashTimer = flashDuration;
      flashColor = _flashColor;
      Tint(_flashColor);
    }
    SetTintKeywords(true); // multiple projectile hits (often from mirv) will reset to flashed state
  }
  
  //-------------------------------------------------------  
  public void       SetTintKeywords(bool enable) // Enable/disable tint keywords
  {
    // The material list is built lazily on first use and rebuilt whenever it is empty.
    if (childMaterials == null || childMaterials.Count <= 0)
      UpdateChildMaterials();
    
    for (int i = 0, count = childMaterials.Count; i < count; ++i)
    {
      var childMaterial = childMaterials[i];
      
      if (enable)
      {
        // Replaces the whole keyword list on each material, not only FLASH_ON.
        childMaterial.shaderKeywords = shaderKeywordsOn;
      }
      else
      {
        childMaterial.shaderKeywords = shaderKeywordsOff;
      }
    }
  }
  
  //-------------------------------------------------------
  public void Tint(Color col)
  {
    for (int i = 0, count = childMaterials.Count; i < count; ++i)
    {
      childMaterials[i].SetColor(flashPropID, col);
    }
  }

  //-------------------------------------------------------
  void OnDestroy()
  {
    for (int i = 0, count = childMaterials.Count; i < count; ++i)
    {
      // These are the instances made by renderer.materials, which this component owns and must
      // destroy.
      Destroy(childMaterials[i]);
    }

    childMaterials = null;
  }
}
