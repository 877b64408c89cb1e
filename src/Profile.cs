using System;
using UnityEngine;

public class Profile
{
  public static readonly int DEPRECATEDMaxCrewMembers = 3; // Until we have a crew value from consts...
  
  public MetaUTF8String Name;             // Provided by player, not case-sensitive
  public string AdminID;            // To allow the player some control over their profile once offline (e.g. reset profile despite having lost their original KEY) - currently unused by server
  public string InviteID;           // For generating invites to save to our server
  public MetaID CartelUID;           // The player's cartel (part 1) - points to Cartel table on server database.
  public MetaID ReqCartelMsg;        // The player's pending cartel invitation (part 2)
	public ServerTime FirstLogin;		// The time of first login  
  public ServerTime LastHealthUpdate;  // The time the player's health was last updated.
  public float Health;              // The player's health (updates with time) - it's actually a %
  public string FaceBookID;         // FaceBook ID, for matching ourselves to an FB account
  
  public bool DEPRECATED_PendingPurchase;   // To support multiple devices (and iTunes) we need to store the state of play, so we don't help people cheat by losing their device after making a purchase
  public bool Specere;              // For future use by the admin console, to allow us to do stuff like fix someone's profile without modifying build, etc..
  public bool InviteUsed;           // Has the player used an invite from someone else
  
  public bool DEPRECATED_BeatenTheBank;     // the player has done a reasonable job with the bank
  
  public int DEPRECATED_IconLeaguePersonal;   // The personal part of the player's IconLeague score
  
  public ServerTime DEPRECATED_HaloPersonal;       // The personal part of the player's Halo time
  
  public int NGC4826;               // The player's battle zone grade (00-99) min = F F and max = A+ A+
  
  public int DEPRECATED_RainDay;            // this is the player's current streak (consecutive days)
  public ServerTime DEPRECATED_RainLastTime;

  public int InitialRewardIndex;    // Index of the initial login reward or -1 if not rewarded
  public ServerTime InitialRewardTime;  // The time the player claimed the initial login reward
  public int ConstantRewardIndex;    // Index of the constant login reward or -1 if not rewarded
  public ServerTime ConstantRewardTime;  // The time the player claimed the constant login reward
  
  public string[] ConsumedOffers;
  public ServerTime ChatBanUntil; //player cannot talk until the time is up. (player/admin set)
  
  public float Random; // For service runs, so we don't always send the same way
  
  public int PushNotifs;            // Bitmask of push notifications where a 1 specifies that the notification is switched on. For Settings screen.
     
  public string DEPRECATEDclientString; //this is some cross screen persisted client data that doesnt fit particularly well anywhere else. Can be used for stuff like remembered run num from stage details.

  public override string ToString()
  {
    // ToString builds a multi-line debug dump, one "label value" pair per line; it reads the
    // profile and analytics IDs from ProfileManager rather than from this object.
    string result = string.Empty;
    result += Name + "\n";
    result += "ProfID " + MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "\n";
    result += "AnalID " + MonoSingletonAuto<ProfileManager>.Instance.GetAnalID() + "\n";
    result += "AdminID " + AdminID + "\n";
    result += "InviteID " + InviteID + "\n";
    result += "InviteUsed " + InviteUsed + "\n";
    result += "BeatenTheBank " + DEPRECATED_BeatenTheBank + "\n";
    // Cartel IDs and the cartel request are optional, so their lines are left out when null rather
    // than printing an empty label.
    if (CartelUID != null)
    {
      result += "Cartel " + CartelUID + "\n";
    }
    if (ReqCartelMsg != null)
    {
      result += "Cartel request " + ReqCartelMsg + "\n";
    }
    result += "FirstLogin " + FirstLogin + "\n";
    result += "FaceBookID " + FaceBookID + "\n";
    result += "PendingPurchase " + DEPRECATED_PendingPurchase + "\n";
    result += "IconLeaguePersonal " + DEPRECATED_IconLeaguePersonal + "\n";
    result += "HaloPersonal " + DEPRECATED_HaloPersonal + "\n";
    result += "NGC4826 " + NGC4826 + "\n";
    // A chat ban is listed only while it is still running; a null or already past ban time prints
    // nothing.
    if (ChatBanUntil != null &&
        ChatBanUntil.IsInTheFuture())
    {
      result += "Chat Ban " + ChatBanUntil.ToString() + "\n";
    }
    result += "RainDay " + DEPRECATED_RainDay + "\n";
    result += "RainLastTime " + DEPRECATED_RainLastTime + "\n";
    result += "InitialRewardIndex " + InitialRewardIndex + "\n";
    result += "InitialRewardTime " + InitialRewardTime + "\n";
    result += "ConstantRewardIndex " + ConstantRewardIndex + "\n";
    result += "ConstantRewardTime " + ConstantRewardTime + "\n";
    // The bitmask is shown both as a decimal number and in binary, e.g. 5 prints as "5 (101)", so
    // each switched-on notification bit can be read directly.
    result += "Push Notifications " + PushNotifs + " (" + Convert.ToString(PushNotifs, 2) + ")\n";
    // ConsumedOffers may be null; each offer gets its own line, so an empty array adds nothing.
    if (ConsumedOffers != null)
    {
      foreach (var offer in ConsumedOffers)
      {
        result += "ConsumedOffers " + offer + "\n";
      }
    }
    
    return result;
  }


  public enum DEPRECATEDCrewSlots
  {
    DEPRECATEDcrewSlot0=0,
    DEPRECATEDcrewSlot1=1,
    DEPRECATEDcrewSlot2=2,
    
  }
}
