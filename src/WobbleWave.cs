using System;
using UnityEngine;

/// <summary>
/// Sine wave for camera wobble; Timer runs at Speed radians per second scaled by speedScale, and
/// the result stays within plus or minus Amplitude.
/// </summary>
[Serializable]
public sealed class WobbleWave
{
  // Wave properties
  public float Amplitude;
  public float Speed;
  public float WaveOffset;

  // Wave result and internal timer
  float Result;
  float Timer;

  public float Update(float speedScale = 1.0f)
  {
    // increment timer
    Timer += Speed * Time.deltaTime * speedScale;

    // calculate result
    Result = Mathf.Sin(Timer + WaveOffset) * Amplitude;

    // return
    return Result;
  }

  public void ResetTimer()
  {
    Timer = 0.0f;
  }
}
