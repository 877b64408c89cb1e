using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the game's offers. An offer is available while offers are enabled, it is listed in the
/// meta consts' activeOffers or in a schedule item that is running, and the player has not consumed
/// it. At a trigger point that it names, an available offer whose trigger expression holds is
/// triggered: it is then active for its activeTimeMinutes, and triggers again no sooner than
/// timeFrame minutes after. Trigger times are kept in PlayerPrefs under the offer's uid and
/// storageKey, so a new storageKey arms an offer afresh.
/// </summary>
public class OfferManager : MonoSingletonAuto<OfferManager>
{
  // Trigger points the flow passes without showing an offer: the offers they trigger become active.
  public const string triggerPointEventID_BootToUI = "BootToUI";
  public const string triggerPointEventID_ReturnToUI = "ReturnToUI";
  public const string triggerPointEventID_JoinCartel = "JoinCartel";
  // Trigger points where the front end shows the offer they trigger.
  public const string triggerPointID_OnCartelMenu_End = "OnCartelMenu_End";

  // Offer item whose count multiplies the gems of every gem pack while its offer is active.
  private const string goldFactorItem = "goldFactor";
  private const string offerFileGroup = "Offers";

  private List<OfferData> offers = new List<OfferData>();
  private List<OfferScheduleItem> schedule = new List<OfferScheduleItem>();

  /// <summary>
  /// Called once the boot data is in: loads the offers, their schedule and their content from the
  /// server's data files. With offers disabled there are none.
  /// </summary>
  public void InitOffers()
  {
    offers = new List<OfferData>();
    schedule = new List<OfferScheduleItem>();

    if (!OffersEnabled())
    {
      return;
    }

    ProfileManager prof = MonoSingletonAuto<ProfileManager>.Instance;
    prof.AddServerFileGroup(offerFileGroup, new List<ProfileManager.BootAction>() { new ProfileManager.BootAction(EnumerateData, LoadData) });
    StartCoroutine(prof.GetServerFileGroup(offerFileGroup).RequestFiles_Async(null, delegate(bool error)
    {
      if (error)
      {
        ServerErrorHandler.ProcessServerError();
      }
    }));
  }

  private int EnumerateData()
  {
    return 3;
  }

  private void LoadData()
  {
    ServerDataManager sdm = MonoSingletonAuto<ServerDataManager>.Instance;
    sdm.RequestDataFile("Offers.JSON", delegate(string data)
    {
      try
      {
        offers = LitJson.JsonMapper.ToObject<List<OfferData>>(data) ?? new List<OfferData>();
      }
      catch (Exception e)
      {
        Debug.LogError(e.ToString());
      }
    });
    sdm.RequestDataFile("OfferSchedule.JSON", delegate(string data)
    {
      try
      {
        schedule = LitJson.JsonMapper.ToObject<List<OfferScheduleItem>>(data) ?? new List<OfferScheduleItem>();
      }
      catch (Exception e)
      {
        Debug.LogError(e.ToString());
      }
    });
    MonoSingletonAuto<OfferContentManager>.Instance.LoadData2();
  }

  /// <summary>
  /// The flow has reached an event trigger point: the offers it triggers become active.
  /// </summary>
  public void OnTriggerPointEvent(string triggerPointEventID)
  {
    TriggerOffers(triggerPointEventID);
  }

  /// <summary>
  /// Triggers the offers of a trigger point where an offer can be shown, and gives the uid of the
  /// first one whose display expression holds (empty when there is none).
  /// </summary>
  public string OfferForTriggerPoint(string triggerPointID)
  {
    foreach (OfferData offer in TriggerOffers(triggerPointID))
    {
      if (MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(offer.DisplayExpression()))
      {
        return offer.uid;
      }
    }
    return string.Empty;
  }

  /// <summary>
  /// The offer of that uid, or null.
  /// </summary>
  public OfferData FindOffer(string uid)
  {
    return offers.Find(x => x.uid == uid);
  }

  /// <summary>
  /// The gems a gem pack of that quantity gives while offers are on: the quantity times the largest
  /// gold factor of the active offers (1 when none has one).
  /// </summary>
  public int ApplyOfferGoldFactor(int quantity)
  {
    int factor = 1;
    DateTime now = Now();
    foreach (OfferData offer in offers)
    {
      int count;
      if (offer.offerItems != null && IsActive(offer, now) && offer.OfferItemCounts().TryGetValue(goldFactorItem, out count) && count > factor)
      {
        factor = count;
      }
    }
    return quantity * factor;
  }

  private List<OfferData> TriggerOffers(string pointID)
  {
    List<OfferData> triggered = new List<OfferData>();
    DateTime now = Now();
    foreach (OfferData offer in offers)
    {
      if (!offer.CanTrigger(pointID) || !IsAvailable(offer, now))
      {
        continue;
      }

      DateTime last;
      if (GetTriggerTime(offer, out last) && (now < last.AddMinutes(offer.activeTimeMinutes) || now < last.AddMinutes(offer.timeFrame)))
      {
        continue;
      }

      if (!MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(offer.TriggerExpression()))
      {
        continue;
      }

      PlayerPrefs.SetString(StorageKey(offer), now.ToBinary().ToString());
      triggered.Add(offer);
    }
    return triggered;
  }

  private bool IsActive(OfferData offer, DateTime now)
  {
    DateTime last;
    return IsAvailable(offer, now) && GetTriggerTime(offer, out last) && now < last.AddMinutes(offer.activeTimeMinutes);
  }

  private bool IsAvailable(OfferData offer, DateTime now)
  {
    if (!OffersEnabled())
    {
      return false;
    }

    string[] consumed = MonoSingletonAuto<ProfileManager>.Instance.ConsumedOffers();
    if (consumed != null && Array.IndexOf(consumed, offer.uid) >= 0)
    {
      return false;
    }

    string[] activeOffers = MetaConstsManager.metaConsts.activeOffers;
    if (activeOffers != null && Array.IndexOf(activeOffers, offer.friendlyID) >= 0)
    {
      return true;
    }

    foreach (OfferScheduleItem item in schedule)
    {
      if (item.offerIDs != null && Array.IndexOf(item.offerIDs, offer.friendlyID) >= 0 &&
        now >= item.startDate.AddHours(item.startTime) && now < item.FinishTime())
      {
        return true;
      }
    }
    return false;
  }

  private bool GetTriggerTime(OfferData offer, out DateTime time)
  {
    long binary;
    if (long.TryParse(PlayerPrefs.GetString(StorageKey(offer), string.Empty), out binary))
    {
      time = DateTime.FromBinary(binary);
      return true;
    }
    time = DateTime.MinValue;
    return false;
  }

  private static string StorageKey(OfferData offer)
  {
    return "Offer:" + offer.uid + ":" + offer.storageKey;
  }

  private static bool OffersEnabled()
  {
    return MetaConstsManager.metaConsts != null && MetaConstsManager.metaConsts.enableOffers;
  }

  private static DateTime Now()
  {
    return MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
  }
}
