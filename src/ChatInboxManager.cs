/*
 * Polls the server for the player's postbox and keeps per-group counts of unseen messages for
 * badge display. DoUpdate applies the same menu, queue, restart and error-dialog gates as the
 * cartel chat manager and starts CheckMessages on a backing-off timer. The coroutine first
 * requests the message count and fetches the full postbox only on the first check or when the
 * count has grown. It then walks every group: cartel-gift and advert-card messages are actioned
 * automatically, and text or card messages that have expired, failed their criteria or outlived
 * their lifetime are removed on the server. The remaining messages are compared with a per-group
 * last-seen time that MarkAsSeen saves in player prefs, and Sync saves the total count.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class ChatInboxManager : MonoSingletonAuto<ChatInboxManager>
{
  //
  //  CONSTANTS
  //
  
  private static readonly string preferenceKeyLastSeen = "UI_Inbox_LastSeenMessageCount";
  /// <summary>
  /// The group name is appended to this prefix, giving one stored time per inbox group.
  /// </summary>
  private static readonly string preferenceKeyMostRecent = "UI_Inbox_MostRecentMessageDate_";
  
  //
  //  FIELDS
  //

  private bool inUpdate = false;

  /// <summary>
  /// Set by RequestUpdate; it bypasses Disabled mode and the timer until CheckMessages clears it.
  /// </summary>
  private bool forceUpdate = false;

  /// <summary>
  /// Incremented after each check that passes the time gate; Sync does nothing until it is
  /// non-zero.
  /// </summary>
  private int updateCounter = 0;
  
  private int spanNextCheck = 0;
  
  private Mode mode = Mode.Monitoring;
  
  /// <summary>
  /// A value of -1 means no count has been loaded yet, which makes the first successful check fetch
  /// the whole postbox.
  /// </summary>
  private int lastNotifiedCount = -1;

  /// <summary>
  /// Rebuilt for each group on every postbox fetch; MarkAsSeen copies from it.
  /// </summary>
  private Dictionary<MetaMessage.InBoxGroup, ServerTime> mostRecentMessageDate = new Dictionary<MetaMessage.InBoxGroup, ServerTime>();

  /// <summary>
  /// Filled only by MarkAsSeen; until then CheckMessages reads the stored time from player prefs on
  /// each fetch.
  /// </summary>
  private Dictionary<MetaMessage.InBoxGroup, ServerTime> lastSeenMessageDate = new Dictionary<MetaMessage.InBoxGroup, ServerTime>();

  /// <summary>
  /// Replaced per group on each fetch and zeroed by MarkAsSeen.
  /// </summary>
  private Dictionary<MetaMessage.InBoxGroup, int> unseenMessageCounts = new Dictionary<MetaMessage.InBoxGroup, int>();

  /// <summary>
  /// Starts at the current time, so the first allowed DoUpdate call starts a check.
  /// </summary>
  private DateTime timeNextCheck = DateTime.Now;

  //
  //  MESSAGE INTERFACE
  //

  public enum Mode
  {
    Disabled,
    Monitoring,
  };
    
  //
  //  REQUESTS
  //
  
  public void RequestUpdate()
  {
    forceUpdate = true;
  }

  public int UpdateCounter { get { return updateCounter; } }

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

  public int GetUnseenCount()
  {
    // Sums every group, and returns 0 outside Monitoring mode.
    int count = 0;
    if (mode == Mode.Monitoring)
    {
      foreach(KeyValuePair<MetaMessage.InBoxGroup, int> pair in unseenMessageCounts)
      {
        count += pair.Value;
      }
    }
    return count;
  }

  /// <summary>
  /// Returns 0 outside Monitoring mode or for a group no fetch has processed yet.
  /// </summary>
  public int GetUnseenCount(MetaMessage.InBoxGroup group)
  {
    int count;
    if (mode == Mode.Monitoring && unseenMessageCounts.TryGetValue(group, out count))
    {
      return count;
    }
    return 0;
  }

  /// <summary>
  /// After this, the next fetch counts only messages later than the saved time, so the badge stays
  /// clear until a newer message arrives.
  /// </summary>
  public void MarkAsSeen(MetaMessage.InBoxGroup group)
  {
    ServerTime mostRecent;
    if (mostRecentMessageDate.TryGetValue(group, out mostRecent))
    {
      // When the group has never been processed, only the count is reset and nothing is saved.
      lastSeenMessageDate[group] = mostRecent;
      string key = preferenceKeyMostRecent + group.ToString();
      PlayerPrefsHelper.WriteString(key, mostRecent.Time().ToBinary().ToString());
    }
    unseenMessageCounts[group] = 0;
  }

  public void Sync()
  {
    // Skipped until at least one check has run.
    if (updateCounter != 0)
    {
      List<MetaMessage> messageList0 = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.Default);
      List<MetaMessage> messageList1 = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.News);
      List<MetaMessage> messageList2 = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.Rewards);
      // Missing lists count as zero.
      lastNotifiedCount = (messageList0 != null ? messageList0.Count : 0) + (messageList1 != null ? messageList1.Count : 0) + (messageList2 != null ? messageList2.Count : 0);
      
      // The saved count is read back on the first check after a restart.
      PlayerPrefsHelper.WriteInt(preferenceKeyLastSeen, lastNotifiedCount);
    }
  }
  
  //
  //  UPDATE
  //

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
    
    // Prevents a second coroutine from starting while one is waiting on the server.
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
      forceUpdate = false;
      
      // UI update flag
      bool haveUpdatedContent = false;
      
      // Request the updated postbox summary
      bool requestComplete = false;
      bool requestHadError = false;
      // The callback only sets flags; the loop below yields one frame at a time until it fires.
      MonoSingletonAuto<ProfileManager>.Instance.RequestPostBoxNum(
        delegate(bool errorOccurred)
        {
          requestComplete = true;
          requestHadError = errorOccurred;
        });
      
      while (requestComplete == false)
      {
        yield return null;
      }

      // If the request was successful
      if (requestHadError == false)
      {
        // Check whether our copy of the postbox needs updating

        int newPostBoxNum = MonoSingletonAuto<ProfileManager>.Instance.NumPostBox;
        bool fetchPostBox = false;

        if (lastNotifiedCount < 0)
        {
          // The stored count defaults to the server's count, but the postbox is fetched on this
          // first check regardless.
          lastNotifiedCount = PlayerPrefsHelper.ReadInt(preferenceKeyLastSeen, newPostBoxNum);
          fetchPostBox = true;
        }
        else
        {
          // A count that is equal or lower does not trigger a fetch, so the interval keeps backing
          // off.
          fetchPostBox = newPostBoxNum > lastNotifiedCount;
        }
        
        if (fetchPostBox)
        {
          // Request the updated postbox
          requestComplete = false;
          MonoSingletonAuto<ProfileManager>.Instance.RequestPostBox(
          delegate(bool errorOccurred)
          {
            requestComplete = true;
            requestHadError = errorOccurred;
          });
          
          while (requestComplete == false)
          {
            yield return null;
          }

          // If the request succeeded
          if (requestHadError == false)
          {
            // Iterate over the inbox groups
            for (int groupIndex = 0; groupIndex < (int)MetaMessage.InBoxGroup.Count; ++groupIndex)
            {
              // Relies on the enum's values running from 0 up to Count.
              MetaMessage.InBoxGroup group = (MetaMessage.InBoxGroup)groupIndex;

              // Fetch the most recently seen date
              ServerTime mostRecentMessageTime = new ServerTime(0);
              ServerTime lastSeenMessageTime;
              // A missing or unparseable stored time leaves the value at zero, so every visible
              // message in the group counts as unseen.
              if (lastSeenMessageDate.TryGetValue(group, out lastSeenMessageTime) == false)
              {
                lastSeenMessageTime = new ServerTime(0);
                string key = preferenceKeyMostRecent + group.ToString();
                string mostRecentMessageDateAsString = PlayerPrefsHelper.ReadString(key, string.Empty);
                long dateData;
                if (mostRecentMessageDateAsString.Length > 0 && long.TryParse(mostRecentMessageDateAsString, out dateData))
                {
                  DateTime dt = DateTime.FromBinary(dateData);
                  lastSeenMessageTime = new ServerTime(dt);
                }
              }
              
              int unseenMessages = 0;
              
              // Look at each message
              // We're creating a local instance since we'll be modifying the message container whilst iterating over the messages
              List<MetaMessage> messageList = new List<MetaMessage>(MonoSingletonAuto<ProfileManager>.Instance.GetMessages(group));
              foreach (MetaMessage messageItem in messageList)
              {
                bool messageIsVisible = true;

                // Handle special messages

                // Cartel gift
                if (messageItem.MsgType == MetaMessageType.MsgTypeRequestedCard)
                {
                  // Cartel gift messages are claimed automatically and never counted as unseen.
                  messageIsVisible = false;
                  
                  requestComplete = false;
                  MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(new MetaID[]{messageItem.InternalID}, 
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
                    // The first string entry is passed as the card for analytics.
                    MenuMode_Helpers.RecordAnalyticsForCardReward(messageItem.Strs[0].text, "inbox_cartelgift");
                  }
                  else
                  {
                    hadServerError = true;
                  }
                }
                // Ad Watched
                else if (messageItem.MsgType == MetaMessageType.MsgTypeAdvertCard)
                {
                  // Advert card messages are also claimed automatically and hidden.
                  messageIsVisible = false;
                  
                  requestComplete = false;
                  MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(new MetaID[]{messageItem.InternalID}, 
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
                    MenuMode_Helpers.RecordAnalyticsForCardReward(messageItem.Card(), "inbox_advertwatched");
                  }
                  else
                  {
                    hadServerError = true;
                  }
                }
                // Text message
                else if (messageItem.MsgType == MetaMessageType.MsgTypeNewText)
                {
                  // A text message is removed when it has expired, fails its criteria, or has
                  // outlived the lifetime for read or unread messages.
                  bool removeMessage = false;
                  if (messageItem.HasExpired())
                  {
                    removeMessage = true;
                  }
                  else if (FailsFilterCriteria(messageItem))
                  {
                    removeMessage = true;
                  }
                  else if (messageItem.OpenedDate.IsInTheFuture(messageItem.TimeStamp))
                  {
                    // A message counts as read when its opened date is later than its sent time;
                    // for example, with a read lifetime of 7 days, a message read 8 days ago is
                    // removed.
                    double daysSinceRead = messageItem.OpenedDate.SpanFromServer().TotalDays;
                    removeMessage |= (daysSinceRead >= MetaConstsManager.metaConsts.inboxReadMessageLifetime);
                  }
                  else
                  {
                    // An unread message is removed once its age since sending reaches the unread
                    // lifetime.
                    double daysSinceSent = messageItem.TimeStamp.SpanFromServer().TotalDays;
                    removeMessage |= (daysSinceSent >= MetaConstsManager.metaConsts.inboxUnreadMessageLifetime);
                  }

                  if (removeMessage)
                  {
                    messageIsVisible = false;
                    
                    requestComplete = false;
                    // Text messages are removed through an action request, while card messages use
                    // a dismiss request.
                    MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(new MetaID[]{messageItem.InternalID}, 
                    delegate(bool errorOccurred)
                    {
                      requestComplete = true;
                      requestHadError = errorOccurred;
                    });
                    
                    while (requestComplete == false)
                    {
                      yield return null;
                    }
                    
                    if (requestHadError)
                    {
                      // A failed removal records the error, but the loop goes on to the remaining
                      // messages.
                      hadServerError = true;
                    }
                  }
                }
                else if (messageItem.MsgType == MetaMessageType.MsgTypeNewCard)
                {
                  bool removeMessage = false;
                  if (messageItem.HasExpired())
                  {
                    removeMessage = true;
                  }
                  else if (FailsFilterCriteria(messageItem))
                  {
                    removeMessage = true;
                  }

                  if (removeMessage)
                  {
                    messageIsVisible = false;
                    
                    requestComplete = false;
                    MonoSingletonAuto<ProfileManager>.Instance.RequestDismissPost(new MetaID[]{messageItem.InternalID}, 
                    delegate(bool errorOccurred)
                    {
                      requestComplete = true;
                      requestHadError = errorOccurred;
                    });
                    
                    while (requestComplete == false)
                    {
                      yield return null;
                    }
                    
                    if (requestHadError)
                    {
                      hadServerError = true;
                    }
                  }
                }

                // If the message is still in the postbox
                if (messageIsVisible)
                {
                  // Update the most recent message
                  if (messageItem.TimeStamp.IsInTheFuture(mostRecentMessageTime))
                  {
                    mostRecentMessageTime = messageItem.TimeStamp; 
                  }
                  
                  // Update the unseen count
                  if (messageItem.TimeStamp.IsInTheFuture(lastSeenMessageTime))
                  {
                    ++unseenMessages;
                  }
                }
              }
              
              // Each group's entries are overwritten on every successful fetch.
              mostRecentMessageDate[group] = mostRecentMessageTime;
              unseenMessageCounts[group] = unseenMessages;
            }
            
            // Record the latest post count as having been received and updated
            lastNotifiedCount = newPostBoxNum;
            // Resets the poll interval to its minimum.
            haveUpdatedContent = true;
          }
          else
          {
            hadServerError = true;
          }
        }
      }
      else
      {
        hadServerError = true;
      }

      // Example with min 10, max 120 and delta 30: quiet checks grow the span 10, 40, 70, 100 and
      // then stay at 120; a fetch resets it to 10.
      UpdateCheckSpan(ref spanNextCheck, MetaConstsManager.metaConsts.inboxNewPostCheck_IntervalMin, MetaConstsManager.metaConsts.inboxNewPostCheck_IntervalMax, MetaConstsManager.metaConsts.inboxNewPostCheck_IntervalDelta, haveUpdatedContent);
      timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(spanNextCheck);
      ++updateCounter;
    }

    // Cleared before error handling, so a later DoUpdate can start a new check.
    inUpdate = false;
    
    // Process any server errors we had
    if (hadServerError)
    {
      ServerErrorHandler.ProcessServerError();
    }
  }
  
  /// <summary>
  /// Returns true only when client checks are enabled, the message has criteria text, it was not
  /// opened after being sent, and the profile evaluates the expression as false.
  /// </summary>
  bool FailsFilterCriteria(MetaMessage msg)
  {
    // If we're not checking filter criteria
    if (MetaConstsManager.metaConsts.inboxClientCheckMsgCriteria == false)
    {
      return false;
    }

    // If there's no criteria on the message
    if (msg.Criteria == null || string.IsNullOrEmpty(msg.Criteria.text))
    {
      return false;
    }
    
    // If this message was read after it was sent, we do not need to ensure that it meets criteria.
    // Doing so would mean that a criteria change that happens after a message is read could cause the message to be removed from the mailbox.
    bool wasReadOnReceipt = msg.OpenedDate.IsInTheFuture(msg.TimeStamp);
    if (wasReadOnReceipt)
    {
      return false;
    }

    // Evaluate the criteria
    bool result = (MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(msg.Criteria.text) == false);
    return result;
  }

  void UpdateCheckSpan(ref int value, int min, int max, int delta, bool hasNewContent)
  {
    // New content snaps the span to min; otherwise it grows by delta and is clamped to the range
    // from min to max.
    value = hasNewContent ? min : Mathf.Clamp(value + delta, min, max);
  }

  /// <summary>
  /// Counts text messages in the group whose opened date is not later than their sent time,
  /// independent of the last-seen tracking, and returns 0 when the profile manager reports it is
  /// not safe to request.
  /// </summary>
  public static int UnreadMessageCount(MetaMessage.InBoxGroup group)
  {
    int count = 0;
    if (MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest())
    {
      List<MetaMessage> messageList = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(group);
      int numMessages = messageList.Count;
      
      int i;

      // Look for written messages in this group
      for (i = 0; i < numMessages; ++i)
      {
        MetaMessage messageItem = messageList[i];
        if (messageItem.MsgType == MetaMessageType.MsgTypeNewText)
        {
          if (!messageItem.OpenedDate.IsInTheFuture(messageItem.TimeStamp))
          {
            ++count;
          }
        }
      }
    }
    return count;
  }
}
