/*
 * Holds one offer's server-defined fields and derives values from them on demand. The two joined
 * expression strings and the item count table are computed on first use and then cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class OfferData
{
  public string friendlyID;
  public string uid;
  public string triggerPoint;
  public string[] triggerExpression;
  public string[] displayExpression;
  public int timeFrame;
  public string contentID;
  public int activeTimeMinutes;
  public int storageKey;
  public string[] offerItems;
  public string[] offerItemsDisplay;
  public string[] offerItemTextOverrides;
  public string iapID;
  public string analyticsID;

  private string resolvedTriggerExpression;
  private string resolvedDisplayExpression;
  private Dictionary<string, int> offerItemCounts;

  public bool CanTrigger(string activePoint)
  {
    // A substring test, so a triggerPoint of "Shop" matches an active point of "ShopOpen".
    return activePoint.Contains(triggerPoint);
  }

  /// <summary>
  /// Appends a space after every token, so ["level", "&gt;", "5"] gives "level &gt; 5 " with a
  /// trailing space. The cached result is returned from then on, so later changes to the array are
  /// not picked up.
  /// </summary>
  public string TriggerExpression()
  {
    if (resolvedTriggerExpression != null)
      return resolvedTriggerExpression;

    StringBuilder sb = new StringBuilder();
    foreach (string s in triggerExpression)
    {
      sb.Append(s);
      sb.Append(" ");
    }

    resolvedTriggerExpression = sb.ToString();
    return resolvedTriggerExpression;
  }

  /// <summary>
  /// Same join and caching as TriggerExpression, applied to displayExpression.
  /// </summary>
  public string DisplayExpression()
  {
    if (resolvedDisplayExpression != null)
      return resolvedDisplayExpression;

    StringBuilder sb = new StringBuilder();
    foreach (string s in displayExpression)
    {
      sb.Append(s);
      sb.Append(" ");
    }

    resolvedDisplayExpression = sb.ToString();
    return resolvedDisplayExpression;
  }

  /// <summary>
  /// Counts repeated item IDs, so ["coin", "coin", "gem"] yields coin=2 and gem=1. The cached
  /// dictionary itself is returned, so edits made by a caller persist.
  /// </summary>
  public IDictionary<string, int> OfferItemCounts()
  {
    if (offerItemCounts == null)
    {
      offerItemCounts = new Dictionary<string, int>(offerItems.Length);
      foreach (string s in offerItems)
      {
        if (!offerItemCounts.ContainsKey(s))
        {
          offerItemCounts[s] = 0;
        }
        ++offerItemCounts[s];
      }
    }

    return offerItemCounts;
  }
}
