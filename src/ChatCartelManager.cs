/*
 * Polls the server for cartel chat messages on a backing-off timer and keeps capped lists of the
 * full history and of the deleted, modified and new deltas for the chat UI to read. Something
 * outside must call DoUpdate repeatedly. It starts the CheckMessages coroutine only when the menu
 * state, the server queue, restart flags and error dialogs allow it, and only when the timer has
 * run out or RequestUpdate forced a check. The coroutine merges each returned page into the held
 * lists. It raises the pending flag when a valid new message is later than the last-notified time,
 * which Sync advances and saves in player prefs. Consumers watch UpdateCounter and call
 * ClearMessageDeltas after applying the deltas.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class ChatCartelManager : MonoSingletonAuto<ChatCartelManager>
{
  //
  //  CONSTANTS
	//
	
  private static readonly string preferenceKey = "UI_Chat_LastSeenServerTime";

  //
  //  FIELDS
  //

  private bool inUpdate = false;

  /// <summary>
  /// Set by RequestUpdate; it bypasses both Disabled mode and the timer, and CheckMessages clears
  /// it once the check begins.
  /// </summary>
  private bool forceUpdate = false;

  /// <summary>
  /// Incremented once per check that passes the time gate, even when the cartel is invalid or the
  /// server request failed.
  /// </summary>
  private int updateCounter = 0;
  
  /// <summary>
  /// Seconds until the next poll, recomputed by UpdateCheckSpan after every check.
  /// </summary>
  private int spanNextCheck = 0;
  
  private Mode mode = Mode.Monitoring;
	
	/// <summary>
	/// Newest server time the player has been notified of; valid new messages stamped later than
	/// this raise the pending flag.
	/// </summary>
	private ServerTime lastNotifiedMessageTime;

  /// <summary>
  /// Starts at the current time, so the first allowed DoUpdate call starts a check.
  /// </summary>
  private DateTime timeNextCheck = DateTime.Now;

  /// <summary>
  /// Cap for every held list, set in OnCreate.
  /// </summary>
  private int heldMessagesLimit;

  /// <summary>
  /// Set by CheckMessages and cleared only by Sync.
  /// </summary>
  private bool haveNewMessages = false;
  
  //
  //  INIT
  //

  public override void OnCreate()
  {
    base.OnCreate();
    // Holds three pages of messages; for example, a page size of 50 allows 150 held messages per
    // list.
    heldMessagesLimit = MetaConstsManager.metaConsts.chatCartelMaxMessageCount * 3;

    // Open stored 'last viewed time'
    if (PlayerPrefsHelper.ContainsKey(preferenceKey))
    {
      String dateTimeAsString = PlayerPrefsHelper.ReadString(preferenceKey, String.Empty);
      // Sync stores the value as the decimal text of DateTime.ToBinary, so it is parsed back the
      // same way.
      DateTime dt = DateTime.FromBinary(Convert.ToInt64(dateTimeAsString));
			lastNotifiedMessageTime = new ServerTime(dt);
    }
		else
		{
			// With nothing stored, messages stamped before this first run do not raise the pending
			// flag.
			lastNotifiedMessageTime = new ServerTime(DateTime.UtcNow);
		}
	}

  //
  //  MESSAGE INTERFACE
  //

public enum Mode
  {
    /// <summary>
    /// Disabled stops timed polls, though a forced update still runs.
    /// </summary>
    Disabled,
    Monitoring,
    /// <summary>
    /// Viewing switches the poll interval to the chat refresh constants; only Monitoring reports
    /// pending messages.
    /// </summary>
    Viewing,
  };

  public int UpdateCounter { get { return updateCounter; } }

  /// <summary>
  /// Server messages are kept newest page first, and the oldest are dropped from the end.
  /// </summary>
  List<MetaChatMessage> allMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> AllMessages { get { return allMessages; } }
  
  /// <summary>
  /// The three delta lists below accumulate across checks until ClearMessageDeltas empties them.
  /// </summary>
  List<MetaChatMessage> delMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> DelMessages { get { return delMessages; } }
  
  List<MetaChatMessage> modMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> ModMessages { get { return modMessages; } }

  List<MetaChatMessage> newMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> NewMessages { get { return newMessages; } }

  /// <summary>
  /// Local messages are appended at the end and trimmed from the front, the opposite order to the
  /// server lists.
  /// </summary>
  List<MetaChatMessage> allLocalMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> AllLocalMessages { get { return allLocalMessages; } }

  List<MetaChatMessage> newLocalMessages = new List<MetaChatMessage>();
  public List<MetaChatMessage> NewLocalMessages { get { return newLocalMessages; } }

  public void InjectLocalMessage(MetaChatMessage chatMessage)
  {
    // Add to the standard queue
    newLocalMessages.Add(chatMessage);

    // Remove any old messages
    if (newLocalMessages.Count > heldMessagesLimit)
    {
      // Drops the oldest entries; with a limit of 150 and 151 entries, one item at index 0 is
      // removed.
      newLocalMessages.RemoveRange(0, newLocalMessages.Count - heldMessagesLimit);
    }

    // Add to the all messages queue
    allLocalMessages.Add(chatMessage);

    // Remove any old messages
    if (allLocalMessages.Count > heldMessagesLimit)
    {
      allLocalMessages.RemoveRange(0, allLocalMessages.Count - heldMessagesLimit);
    }
  }

  /// <summary>
  /// Keeps allMessages and allLocalMessages, so the UI can apply the deltas and then reset them
  /// without losing history.
  /// </summary>
  public void ClearMessageDeltas()
  {
    delMessages.Clear();
    modMessages.Clear();
    newMessages.Clear();
    newLocalMessages.Clear();
  }

  public void ClearAllMessages()
  {
    allMessages.Clear();
    allLocalMessages.Clear();
    delMessages.Clear();
    modMessages.Clear();
    newMessages.Clear();
    newLocalMessages.Clear();
  }

  //
  //  REQUESTS
  //
  
  public void RequestUpdate()
  {
    forceUpdate = true;
  }

  //
  //  TOGGLES
  //

  public void SetMode(Mode newMode)
  {
    mode = newMode;
  }

  //
  //  INBOX STATUS
  //

  public bool GetHasPending()
  {
    if (mode == Mode.Monitoring)
    {
      return haveNewMessages;
    }
    return false;
  }

  /// <summary>
  /// The pending flag is cleared even when the given time is not later than the stored one.
  /// </summary>
  public void Sync(ServerTime serverTime)
  {
    if (serverTime.IsInTheFuture(lastNotifiedMessageTime))
    {
      lastNotifiedMessageTime = serverTime;
      // Persisted so that OnCreate can restore the last-notified time on the next launch.
      PlayerPrefsHelper.WriteString(preferenceKey, lastNotifiedMessageTime.Time().ToBinary().ToString());
    }
    haveNewMessages = false;
  }
  
  public void DoUpdate()
  {
    if (MonoSingleton<MenuController>.ValidInstance() == false)
    {
      return;
    }

    switch (MenuController.GetMode())
    {
      case MenuController.MenuModes.rewards:
      case MenuController.MenuModes.exit:
      case MenuController.MenuModes.debug:
      case MenuController.MenuModes.noMode:
      case MenuController.MenuModes.boot:
        return;
    }

    // if for some reason the mode isn't correctly set on first boot. 
    if (MenuController.GetMode() == MenuController.MenuModes.noMode )
    {
      return;
    }

    // Holds off while other server requests are still queued.
    if( MonoSingletonAuto<ServerDataManager>.ValidInstance() && MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0 )
    {
      return;
    }

    if( GameFlowController.ForceRestart )
    {
      return;
    }

    if( GameFlowController.PendingRestart )
    {
      return;
    }

    if ( ServerErrorHandler.DialogOpen() )
    {
      return;
    }
    
    // Prevents a second coroutine from starting while one is still waiting on the server.
    if (!inUpdate)
    {
      if (mode != Mode.Disabled || forceUpdate)
      {
        // Time to do an update!
        if (forceUpdate || timeNextCheck < DateTime.Now)
        {
          inUpdate = true;
          // The coroutine is hosted on the menu controller, because this manager only calls
          // StartCoroutine on that instance.
          MonoSingleton<MenuController>.Instance.StartCoroutine(CheckMessages());
        }
      }
    }
  }

  IEnumerator CheckMessages()
  {
    // If there's a server error we'll handle this after the coroutine terminates.
    bool hadServerError = false;
    
    if (forceUpdate || timeNextCheck < DateTime.Now)
    {
      // UI update flag
      bool haveUpdatedContent = false;
      bool requestInboxUpdate = false;

      forceUpdate = false;

      // Without a valid cartel no request is made, but the interval and counter below are still
      // updated.
      if (CartelHelpers.GetIsPlayerCartelValid())
      {
        // Fetch the most recent 'page' of messages from the server
        bool requestComplete = false;
        bool requestHadError = false;
        // The callback only sets flags; the loop below yields one frame at a time until it fires.
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelChatGetAll(MetaConstsManager.metaConsts.chatCartelMaxMessageCount,
          delegate(bool errorOccurred)
          {
            requestComplete = true;
            requestHadError = errorOccurred;
          });

        while (requestComplete == false)
        {
          yield return null;
        }

        if (requestHadError == false)
        {
          // Record the returned message ids
          
          if (MonoSingletonAuto<ProfileManager>.Instance.cartelChat.messages != null && MonoSingletonAuto<ProfileManager>.Instance.cartelChat.messages.Count > 0)
          {
            // Inserting at index 0 puts the fresh page ahead of older ones; with 150 held and 50
            // returned, the trim removes 50 items starting at index 150.
            allMessages.InsertRange(0, MonoSingletonAuto<ProfileManager>.Instance.cartelChat.messages);

            if (allMessages.Count > heldMessagesLimit)
            {
              allMessages.RemoveRange(heldMessagesLimit, allMessages.Count - heldMessagesLimit);
            }
          }

          // Record the returned deleted message ids
          
          if (MonoSingletonAuto<ProfileManager>.Instance.cartelChat.delMessages != null && MonoSingletonAuto<ProfileManager>.Instance.cartelChat.delMessages.Count > 0)
          {
            delMessages.InsertRange(0, MonoSingletonAuto<ProfileManager>.Instance.cartelChat.delMessages);
            
            if (delMessages.Count > heldMessagesLimit)
            {
              delMessages.RemoveRange(heldMessagesLimit, delMessages.Count - heldMessagesLimit);
            }
          }

          // Record the returned modified message ids
          
          if (MonoSingletonAuto<ProfileManager>.Instance.cartelChat.modMessages != null && MonoSingletonAuto<ProfileManager>.Instance.cartelChat.modMessages.Count > 0)
          {
            modMessages.InsertRange(0, MonoSingletonAuto<ProfileManager>.Instance.cartelChat.modMessages);
            
            if (modMessages.Count > heldMessagesLimit)
            {
              modMessages.RemoveRange(heldMessagesLimit, modMessages.Count - heldMessagesLimit);
            }
          }
          
          // Record the returned new message ids
          
          if (MonoSingletonAuto<ProfileManager>.Instance.cartelChat.newMessages != null && MonoSingletonAuto<ProfileManager>.Instance.cartelChat.newMessages.Count > 0)
          {
            newMessages.InsertRange(0, MonoSingletonAuto<ProfileManager>.Instance.cartelChat.newMessages);
            
            if (newMessages.Count > heldMessagesLimit)
            {
              newMessages.RemoveRange(heldMessagesLimit, newMessages.Count - heldMessagesLimit);
            }

            // Walks the full returned list of new messages, not the trimmed held list.
            foreach (MetaChatMessage chatMessage in MonoSingletonAuto<ProfileManager>.Instance.cartelChat.newMessages)
            {
              if (ChatHelpers.GetIsValidMessage(chatMessage))
              {
                // Finding new content resets the poll interval to its minimum.
                if (chatMessage.TimeStamp.IsInTheFuture(lastNotifiedMessageTime))
                {
                  haveUpdatedContent = true;
                  haveNewMessages = true;
                }
              }
            }
            
            if (requestInboxUpdate)
            {
              MonoSingletonAuto<ChatInboxManager>.Instance.RequestUpdate();
            }
          }
          
          // Inject any local messages
          if (newLocalMessages != null && newLocalMessages.Count > 0)
          {
            // Local messages don't count as updated content, they only flag the window as pending
            haveNewMessages = true;
          }

        }
        else
        {
          // The error is only recorded here and is handled after inUpdate is cleared.
          hadServerError = true;
        }
      }

      // Update the next check time
      if (mode == Mode.Viewing)
      {
        // Example with min 5, max 60 and delta 10: quiet checks grow the span 5, 15, 25 and so on
        // up to 60, and new content resets it to 5.
        UpdateCheckSpan(ref spanNextCheck, MetaConstsManager.metaConsts.chatCartelMessagesRefresh_IntervalMin, MetaConstsManager.metaConsts.chatCartelMessagesRefresh_IntervalMax, MetaConstsManager.metaConsts.chatCartelMessagesRefresh_IntervalDelta, haveUpdatedContent);
      }
      else
      {
        UpdateCheckSpan(ref spanNextCheck, MetaConstsManager.metaConsts.chatNewPostCheck_IntervalMin, MetaConstsManager.metaConsts.chatNewPostCheck_IntervalMax, MetaConstsManager.metaConsts.chatNewPostCheck_IntervalDelta, haveUpdatedContent);
      }
      // Uses local time, the same clock as the DoUpdate gate.
      timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(spanNextCheck);
      updateCounter++;
    }

    // Cleared before error handling, so a later DoUpdate can start a new check.
    inUpdate = false;
    
    // Process any server errors we had
    if (hadServerError)
    {
      ServerErrorHandler.ProcessServerError();
    }
  }

  void UpdateCheckSpan(ref int value, int min, int max, int delta, bool hasNewContent)
  {
    // New content snaps the span to min; otherwise it grows by delta and is clamped to the range
    // from min to max.
    value = hasNewContent ? min : Mathf.Clamp(value + delta, min, max);
  }
}
