using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sums several eased offset blends at once; each entry feeds out its offset in per-frame slices
/// until it hands over whatever is left and drops out.
/// </summary>
public class OffsetBlendController
{

  //
  // Our blend settings for each one
  //
  public class OffsetBlendEntry
  {
    public float time;
    public float totalTime;
    /// <summary>
    /// Reciprocal of totalTime, so time runs 0..1 over the blend; e.g. totalTime 0.5 gives 2, and
    /// 1e+38 when totalTime is 0.
    /// </summary>
    public float ooTotalTime;

    public ZALVATIA.EaseValue ease;
    public ZALVATIA.EasingFunctions.EaseType easeType;
    public float easedTime;

    /// <summary>
    /// What is still owed of the offset; paid out in full on the frame the blend completes, so
    /// rounding in the eased slices never leaves the total short.
    /// </summary>
    public Vector3 remainingPos;
    public float remainingRot;
    /// <summary>
    /// Offset per second of eased time; multiplied by an eased time slice in seconds, the slices
    /// add up to the whole offset.
    /// </summary>
    public Vector3 speedPos;
    public float speedRot;
    public Vector3 oldTarget;
  }

  List<OffsetBlendEntry> blendList;

  public OffsetBlendController()
  {
    blendList = new List<OffsetBlendEntry>();
  }

  //
  // Are we actually blending?
  //
  public bool IsBlending()
  {
    return (blendList.Count > 0);
  }

  //
  // In case of blending two offsets, we need a primary offset
  //
  public OffsetBlendEntry MainBlend
  {
    // The oldest blend, since entries are appended in Add and removed in place; null when nothing
    // is blending.
    get { return ((IsBlending()) ? (blendList[0]) : (null)); }
  }

  //
  // We want to add a new offset to blend into
  //
  public void Add(Vector3 offsetPos, float offsetRot, Vector3 oldTarget, float time, ZALVATIA.EasingFunctions.EaseType easeType)
  {
    // we do this to get us a nice multiplying constant instead
    // of dividing because 1/n... also we need a huge value if time was 0
    float ooTotalTime = (time != 0.0f) ? (1.0f / time) : (1e+38f);

    OffsetBlendEntry newEntry = new OffsetBlendEntry();
    newEntry.time = 0;
    newEntry.totalTime = time;
    newEntry.ooTotalTime = ooTotalTime;
    newEntry.ease = new ZALVATIA.EaseValue();
    newEntry.easeType = easeType;
    if (newEntry.ease != null)
      newEntry.ease.SetType(easeType);
    newEntry.easedTime = 0;

    newEntry.remainingPos = offsetPos;
    newEntry.remainingRot = offsetRot;

    // With a zero time the huge reciprocal makes these speeds enormous, but that entry is finished
    // on its first Update and pays remainingPos instead, so the speeds never get used.
    newEntry.speedPos = offsetPos * ooTotalTime;
    newEntry.speedRot = offsetRot * ooTotalTime;
    newEntry.oldTarget = oldTarget;

    blendList.Add(newEntry);
  }

  //
  // Update (basically returns our calculated position)
  //
  public void Update(out Vector3 offsetPos, out float offsetRot)
  {
    // Returns only this frame's increment, not the accumulated offset, so the caller has to add it
    // onto its running position.
    offsetPos = Vector3.zero;
    offsetRot = 0;

    // for frame rate independance
    float dt = Time.deltaTime;

    // go through each of our active blends
    for (int i = 0; i < blendList.Count; )
    {
      OffsetBlendEntry entry = blendList[i];

      // move forward with time
      entry.time += dt * entry.ooTotalTime;

      float oldEase = entry.easedTime;

      // now create our next ease
      if (entry.ease != null && entry.easeType != ZALVATIA.EasingFunctions.EaseType.Linear)
      {
        entry.easedTime = entry.ease.Calculate(entry.time, 1.0f);
      }
      else
      {
        entry.easedTime = entry.time;
      }

      // Eased progress this frame turned back into seconds; e.g. eased 0.30 to 0.45 over a 2 s
      // blend gives 0.3, and speedPos * 0.3 is 15% of the offset.
      float deltaEasedTime = (entry.easedTime - oldEase) * entry.totalTime;

      // if we've not quite completed our time, work out our next based on the speed
      if (entry.time < 1.0f)
      {
        // add our part to our current total
        Vector3 newOffsetPos = entry.speedPos * deltaEasedTime;
        float newOffsetRot = entry.speedRot * deltaEasedTime;

        offsetPos = offsetPos + newOffsetPos;
        offsetRot = offsetRot + newOffsetRot;

        // and reduce our remaining 
        entry.remainingPos -= newOffsetPos;
        entry.remainingRot -= newOffsetRot;

        i++;
      }
      else
      {
        // Completed: hand over the exact remainder and remove the entry without advancing i, so
        // the entry that shifts into slot i is still processed this frame.
        offsetPos = offsetPos + entry.remainingPos;
        offsetRot = offsetRot + entry.remainingRot;
        blendList.RemoveAt(i);
      }
    }
  }

}
