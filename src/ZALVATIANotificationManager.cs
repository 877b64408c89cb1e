using UnityEngine;
using System;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Schedules, cancels and dispatches local notifications through a platform handler.
/// </summary>
public sealed class ZALVATIANotificationManager : MonoSingleton<ZALVATIANotificationManager>
{
	#region Interfaces
	public interface INotificationHandler
	{
		void RegisterPluginListeners();
		void OnStart();
		void OnUpdate();
		void OnApplicationPaused();
		void OnApplicationResumed();
		void OnSchedulingEnabled();
		void OnScheduledNotificationTasksDone();

		int ScheduleLocalNotification(string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false);
		void ScheduleLocalNotificationNow(string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false);
		void CancelScheduledLocalNotification(int id);
		void CancelAllScheduledLocalNotifications();

		bool HasUserPermission();
	}

	public interface INotificationTask
	{
		void OnTaskAdded(ZALVATIANotificationManager mgr);
		bool CanBeScheduled();
		void Schedule(ZALVATIANotificationManager mgr);
	}

	#endregion


	//
	// PUBLIC ENUMERATIONS
	//
	#region Public Enumberations
	public enum iOSBadgeStyle
	{
		AlwaysZero,
		AlwaysOne,
		AutoCount
	}

	public enum iOSPermissionControl
	{
		RequestLocal,
		RequestRemote,
		OtherSDK,
	}

	public enum AndroidCancelPolicy
	{
		Individually,
		CancelAllCall,
	}
	#endregion




	//
	// DELEGATES & EVENTS
	//
	#region Delegates...
	public delegate void NotificationReceivedDelegate(ZALVATIANotification n);
	event NotificationReceivedDelegate notificationListeners;

	public delegate void NotificationSchedulerDelegate(ZALVATIANotificationManager mgr);
	event NotificationSchedulerDelegate schedulerListeners;
	#endregion








	//
	// CONFIGURATION
	//
	#region Configuration Modifiers
	// General
	public bool enableFromStart = true;
	public bool dispatchFromStart = true;
	public string smallIcon;
	public string largeIcon;

	// iOS
	public iOSBadgeStyle badgeStyle = iOSBadgeStyle.AlwaysOne;
	public bool iOSSound = true;
	public iOSPermissionControl iOSPermissions = iOSPermissionControl.OtherSDK;

	// Android
	public AndroidCancelPolicy androidCancelPolicy = AndroidCancelPolicy.Individually;
	public bool androidVerboseDebugLog = false;
	#endregion


	// PRIVATE
	private INotificationHandler impl = null;

	// NOTIFICATIONS
	private List<INotificationTask> tasks = new List<INotificationTask>(16);
	private Queue<ZALVATIANotification> notifications = new Queue<ZALVATIANotification>(8); // while dispatching, take a copy of recently received events

	// SUPPRESSION
	private bool suppressNotificationDispatch = false;
	private bool killIncomingNotifications = false;

	// SCHEDULING
	public bool SchedulingEnabled { get { return schedulingEnabled; } }
	private bool schedulingEnabled = false;
	private bool appSuspended = false;




	#region Unity Entry Point
	//
	// UNITY ENTRY POINT
	//
	void Awake()
	{
		// The handler must exist before RegisterPluginListeners runs, or no plugin events would be
		// hooked up.
		SetNotificationPlatformHandler();
		// Dispatch starts suppressed, and incoming notifications are still queued; Start resumes
		// it only when dispatchFromStart is set.
		StopNotificationDispatch(false);
		RegisterPluginListeners();
		CreateDeferredNotificationTasks();
	}
	#endregion






	#region Called from Unity Engine
	//
	// CALLED FROM UNITY ENGINE
	//
	void Start()
	{
		if(enableFromStart)
		{
			EnableScheduling(true); // Start scheduling notifications
		}

		if(impl != null)
		{
			impl.OnStart();
		}

		if(dispatchFromStart)
		{
			ResumeNotificationDispatch(); // Start dispatching notifications
		}

		// Clear out any notifications that still may linger from before
		CancelAllScheduledLocalNotifications();
	}


	/// <summary>
	/// OnApplicationPause is called when the game is paused or resumed by the user or OS.
	/// (targetting iOS or Android)
	/// </summary>
	public void OnApplicationPause( bool pauseStatus )
	{
		// Recorded so OnApplicationQuit can tell whether the pause path already ran.
		appSuspended = pauseStatus;
		if( appSuspended )
		{
			if( impl != null ) impl.OnApplicationPaused();
			// Tasks schedule only on suspend; on resume everything is cancelled again, so
			// notifications exist only while the app is in the background.
			ScheduleNotificationTasks();
		}
		else
		{
			// Clears what was scheduled at suspend, so a notification does not fire while the game
			// is in the foreground.
			CancelAllScheduledLocalNotifications();

			if(impl != null)
			{
				impl.OnApplicationResumed();
			}
		}
	}

	public void OnApplicationQuit()
	{
		// Quitting without a prior pause still runs the suspend path once, so tasks get scheduled;
		// a pause followed by quit does not schedule twice.
		if(!appSuspended)
		{
			OnApplicationPause(true);
		}
	}

	void Update()
	{
		if(impl != null)
		{
			impl.OnUpdate();
		}

		// While dispatch is suppressed, notifications stay in the queue until
		// ResumeNotificationDispatch.
		if(!suppressNotificationDispatch)
		{
			DispatchQueuedNotifications();
		}
	}
	#endregion




	#region Scheduling and Cancelling Notifications (general)
	//
	// NOTIFICATION SCHEDULING / CANCELLING
	//
	/// <summary>Schedule a local notification.</summary>
	/// Deliver a local notification at a particular time. 
	/// Returns -1 if scheduling not enabled (see EnableScheduling) 
	/// Returns -1 if secondsFromNow is invalid
	/// Otherwise returns an ID for the notification. Number can be re-used. 
	////
	/// \param userId [in] A string identitying the notification, returned on reception in the user info under "ID".
	/// \param secondsFromNow [in] delay in seconds from this moment that the notification must be delivered.
	/// \param bodyText [in] text body of notification.
	/// \param actionText [in] action text of notification. (iOS Only)
	/// \param userInfo [in] dictionary of string,strings. Additional information to return to notification receiver for processing, etc.
	/// \param badgeCount [in] integer indicating number to show on the app badge icon. May be overwritten by notification handler. Disregarded on Android devices.
	public int ScheduleLocalNotification(string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false)
	{
		// Scheduling is rejected while disabled; Start enables it only when enableFromStart is
		// set, so calls made earlier return -1.
		if(!schedulingEnabled) return -1;
		if(secondsFromNow <= 0) return -1;
		// Requests beyond 63072000 seconds (730 days, e.g. 2 * 365 * 86400) are rejected and
		// logged rather than passed to the plugin.
		if(secondsFromNow > 63072000.0)
		{
			Debug.LogError("[ZALVATIANotificationManager] ScheduleLocalNotification("+userId+") Rejected : too far ahead; secondsFromNow="+secondsFromNow);
			return -1;
		}

		// Any exception from the date arithmetic or the platform handler is logged and turns into
		// -1, so callers never see it thrown.
		try
		{
			DateTime t = DateTime.Now.AddSeconds(secondsFromNow);
			Debug.Log("[ZALVATIANotificationManager] ScheduleLocalNotification("+userId+") <"+bodyText+"> @ "+t.ToString());

			if(impl != null)
			return impl.ScheduleLocalNotification(userId, secondsFromNow, bodyText, actionText, userInfo, badgeCount, textAlreadyLocalised);
		}
		catch(System.Exception e)
		{
			Debug.LogError("[ZALVATIANotificationManager] ScheduleLocalNotification("+userId+") secondsFromNow="+secondsFromNow+"; Exception Caught: "+e);
		}

		return -1;
	}


	/// <summary>Identical to ScheduleLocalNotification, except notification is scheduled immediately.</summary>
	public void ScheduleLocalNotificationNow(string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false)
	{
		if(!schedulingEnabled) return;

		Debug.Log("[ZALVATIANotificationManager] ScheduleLocalNotificationNow("+userId+") <"+bodyText+">");
		if(impl != null)
		impl.ScheduleLocalNotificationNow(userId, bodyText, actionText, userInfo, badgeCount, textAlreadyLocalised);
	}


	/// <summary>Unschedule a local notification. Id is as returned by ScheduleLocalNotification.</summary>
	public void CancelScheduledLocalNotification(int id)
	{
		if(impl != null)
		impl.CancelScheduledLocalNotification(id);
	}


	/// <summary>
	/// Unschedule ALL scheduled notifications.
	/// </summary>
	/// <remarks>
	/// They may still be in the notification tray, but are no longer scheduled.
	/// </remarks>
	public void CancelAllScheduledLocalNotifications()
	{
		if(impl != null)
		impl.CancelAllScheduledLocalNotifications();
	}
	#endregion



	#region Notification Listeners (for Incoming Notifications)
	//
	// Notification listeners
	/// Add a handler to receive local/remote notifications.
	/// This allows you to display some UI when the app is running.
	public void AddNotificationListener(NotificationReceivedDelegate del)
	{
		if(del != null) notificationListeners += del;
	}


	/// <summary> Remove a notificaton listener that was added with AddNotificationListener.</summary>
	public void RemoveNotificationListener(NotificationReceivedDelegate del)
	{
		if(del != null) notificationListeners -= del;
	}


	/// <summary> Add a handler to get a chance to schedule local notifications when the
	/// app is suspended, after the notification tasks have been scheduled.
	/// UI should be disabled while the app is suspended.</summary>
	public void AddPreScheduleNotificationListener(NotificationSchedulerDelegate del)
	{
		if(del != null) schedulerListeners += del;
	}


	/// <summary> Remove a scheduler notificaton listener that was previously added with AddPreScheduleNotificationListener.</summary>
	public void RemovePreScheduleNotificationListener(NotificationSchedulerDelegate del)
	{
		if(del != null) schedulerListeners -= del;
	}


	/// <summary>Enable or disable local notification scheduling.</summary>
	public void EnableScheduling(bool enable)
	{
		schedulingEnabled = enable;
		if(schedulingEnabled && impl != null)
		{
			impl.OnSchedulingEnabled();
		}
	}
	#endregion




	#region Stopping and Starting Dispatch
	/// <summary>
	/// When notification dispatch is off, incoming notifications are queued until dispatch resumes.
	///
	/// If you think incoming notifications will overwhelm you while dispatch is off, 
	/// pass killIncomingNotifications as true.
	/// </summary>
	public void StopNotificationDispatch(bool killIncomingNotifications)
	{
		suppressNotificationDispatch = true;
		// When true, EnqueueZALVATIANotification drops new notifications until dispatch resumes.
		this.killIncomingNotifications = killIncomingNotifications;
		if(killIncomingNotifications)
		{
			notifications.Clear();
		}
	}


	/// <summary>
	/// Dispatch all notifications that arrived since dispatch was stopped.
	/// </summary>
	public void ResumeNotificationDispatch()
	{
		suppressNotificationDispatch = false;
		// Resuming also stops dropping, so notifications queued while stopped are delivered on the
		// next Update.
		killIncomingNotifications = false;
	}
	#endregion




	#region Notification Queue and Action Handling
	/// <summary>
	/// Enqueue a local or remote notification for dispatch to application listeners
	/// </summary>
	public void EnqueueZALVATIANotification(ZALVATIANotification.Type type, bool didResumeApp, Dictionary<string, string> userInfo)
	{
		if(killIncomingNotifications == false)
		{
			ZALVATIANotification n = new ZALVATIANotification(type, didResumeApp, userInfo);
			notifications.Enqueue(n);
		}
	}



	//
	// Take the queued notifications, check if they can be dispatched,
	// and pass them on to the notification listeners.
	//
	private void DispatchQueuedNotifications()
	{
		// nothing to dispatch to
		if(killIncomingNotifications || notificationListeners == null)
		{
			notifications.Clear();
			return;
		}

		// dispatch notifications in queue
		while(notifications.Count > 0)
		{
			ZALVATIANotification n = notifications.Dequeue();
			// Notifications that cannot be dispatched are dequeued and dropped, not requeued.
			if(n.CanBeDispatched())
			{
				notificationListeners(n);
			}
		}
	}
	#endregion



	#region Permissions
	// Does the app have permission to handle notifications while running?
	// (For cases where the OS supports turning off notifications)
	public bool HasUserPermission()
	{
		if(impl != null)
		return impl.HasUserPermission();
		return false;
	}
	#endregion





	//-----------------------------------------------------
	// Task Stuff
	private void ScheduleNotificationTasks()
	{
		// When scheduling is disabled, neither tasks nor pre-schedule listeners run on suspend.
		if(!schedulingEnabled) return;

		// for each task that can schedule new notifications
		// just call Schedule on them!
		foreach(INotificationTask t in tasks)
		{
			if(t.CanBeScheduled())
			{
				t.Schedule(this);
			}
		}

		// then let clients do whatever...
		if(schedulerListeners != null) schedulerListeners(this);

		if(impl != null)
		{
			impl.OnScheduledNotificationTasksDone();
		}
	}




	//-----------------------------------------------------
	// Deferred initialization of tasks
	private void CreateDeferredNotificationTasks()
	{
	}


	// For adding in other tasks stuff from other scripts
	public void AddTask(INotificationTask t)
	{
		if(t != null)
		{
			// OnTaskAdded is called after the task is in the list, so the task is already
			// scheduled on the next suspend.
			tasks.Add(t); t.OnTaskAdded(this);
		}
	}



	//-----------------------------------------------------
	// Platform handler setup
	private void SetNotificationPlatformHandler()
	{
		impl = null;
		impl = new ZALVATIANotificationManager_android(this, smallIcon, largeIcon);
	}

	private void RegisterPluginListeners()
	{
		if(impl != null)
		{
			impl.RegisterPluginListeners();
		}
	}



	//-----------------------------------------------------
	// User info conversion
	private Dictionary<string, string> ConvertToZALVATIAUserInfo(object data)
	{
		if(data == null) return null;

		Dictionary<string, object> dataDict = data as Dictionary<string, object>;
		if(dataDict == null) return null;

		int capacity = 8;
		// An empty source dictionary still gets capacity 8. A null value in the source would throw
		// in ToString.
		if(dataDict.Count > 0) capacity = dataDict.Count;

		Dictionary<string, string> userInfo = new Dictionary<string, string>(capacity);
		foreach(KeyValuePair<string, object> kv in dataDict)
		{
			userInfo[kv.Key] = kv.Value.ToString();
		}
		return userInfo;
	}

	private Dictionary<string, string> ConvertToZALVATIAUserInfo(IDictionary dataDict)
	{
		if(dataDict == null) return null;

		int capacity = 8;
		if(dataDict.Count > 0) capacity = dataDict.Count;

		Dictionary<string, string> userInfo = new Dictionary<string, string>(capacity);
		foreach(string key in dataDict.Keys)
		{
			// Every key must be a string, or the foreach cast throws; null values throw in
			// ToString.
			userInfo[key] = dataDict[key].ToString();
		}
		return userInfo;
	}



	//
	// Notification Handler, naming convention is <class>_<platform>
	private sealed class ZALVATIANotificationManager_android : INotificationHandler
	{
		private ZALVATIANotificationManager mgr = null;
		private string smallNotifIcon = null;
		private string largeNotifIcon = null;


		public ZALVATIANotificationManager_android(ZALVATIANotificationManager mgr, string smallIcon, string largeIcon)
		{
			this.mgr = mgr;
			SetupDefaultNotifIcons(smallIcon, largeIcon);
		}


		public void RegisterPluginListeners()
		{
			Prime31.EtceteraAndroidManager.notificationReceivedEvent += OnLocalNotificationReceived;
		}

		public void OnStart()
		{
			Prime31.EtceteraAndroid.checkForNotifications();
		}

		public void OnUpdate()
		{
		}

		public void OnApplicationPaused()
		{
		}

		public void OnApplicationResumed()
		{
			Prime31.EtceteraAndroid.checkForNotifications();
		}

		public void OnSchedulingEnabled()
		{
		}

		public void OnScheduledNotificationTasksDone()
		{
		}

		public int ScheduleLocalNotification(string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false)
		{
			// The ID comes from a counter that CancelAllScheduledLocalNotifications resets to 0,
			// so IDs repeat after each cancel-all.
			int notifTrackerID = nidFactory.GetNextID();

			if(!textAlreadyLocalised)
			{
				// Texts that are not keys in TextManager are sent as they are.
				if(TextManager.GetHasMessage(bodyText)) bodyText = TextManager.Msg(bodyText);
				if(TextManager.GetHasMessage(actionText)) actionText = TextManager.Msg(actionText);
			}

			// The caller's dictionary is modified in place when one is passed; the ID, NID and
			// SCHEDREF keys overwrite any caller values.
			if(userInfo == null) userInfo = new Dictionary<string, string>(8);
			userInfo["ID"] = userId;
			userInfo["NID"] = notifTrackerID.ToString();
			// SCHEDREF is unique within this handler's lifetime and lets
			// OnLocalNotificationReceived skip a repeat delivery of the same notification.
			userInfo["SCHEDREF"] = GetNextScheduleRef().ToString();

			string userInfoJson = ConvertUserInfoToJson(userInfo);
			if(mgr.androidVerboseDebugLog)
			{
				Debug.Log("[AND] ScheduleNotification {title="+GetTitleText()+"; secondsFromNow="+secondsFromNow+"; extraData="+userInfoJson+"nid="+notifTrackerID+"}");
			}

			// The fractional part of secondsFromNow is truncated, so 0.5 seconds becomes 0. The
			// body text is passed for both text arguments.
			Prime31.EtceteraAndroid.scheduleNotification((long)secondsFromNow, GetTitleText(), bodyText, bodyText, userInfoJson, smallNotifIcon, largeNotifIcon, notifTrackerID);
			return notifTrackerID;
		}

		public void ScheduleLocalNotificationNow(string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false)
		{
			int notifTrackerID = nidFactory.GetNextID();

			if(!textAlreadyLocalised)
			{
				if(TextManager.GetHasMessage(bodyText)) bodyText = TextManager.Msg(bodyText);
				if(TextManager.GetHasMessage(actionText)) actionText = TextManager.Msg(actionText);
			}

			if(userInfo == null) userInfo = new Dictionary<string, string>(8);
			userInfo["ID"] = userId;
			userInfo["NID"] = notifTrackerID.ToString();
			userInfo["SCHEDREF"] = GetNextScheduleRef().ToString();

			string userInfoJson = ConvertUserInfoToJson(userInfo);
			if(mgr.androidVerboseDebugLog)
			{
				Debug.Log("[AND] ScheduleNotificationNow {title="+GetTitleText()+"; extraData="+userInfoJson+"nid="+notifTrackerID+"}");
			}

			// A delay of 0 delivers at once, but the returned tracker ID is discarded, so only a
			// cancel-all can cancel it.
			Prime31.EtceteraAndroid.scheduleNotification(0L, GetTitleText(), bodyText, bodyText, userInfoJson, smallNotifIcon, largeNotifIcon, notifTrackerID);
		}

		public void CancelScheduledLocalNotification(int id)
		{
			if(mgr.androidVerboseDebugLog)
			{
				Debug.Log("[AND] CancelNotification ("+id+")");
			}
			Prime31.EtceteraAndroid.cancelNotification(id);
		}

		public void CancelAllScheduledLocalNotifications()
		{
			if(mgr.androidVerboseDebugLog)
			{
				Debug.Log("[AND] CancelAllNotifications");
			}

			if(mgr.androidCancelPolicy == AndroidCancelPolicy.Individually)
			{
				// Cancels every ID from 0 through the last one used. If the last used ID is -1,
				// nothing is looped over.
				CancelNotifications(0, nidFactory.GetLastUsedID());
			}
			else
			{
				Prime31.EtceteraAndroid.cancelAllNotifications();
			}

			// ~ The 'next NID' for each successive Android notification starts at 0 again ~
			nidFactory.ResetID();
		}

		public bool HasUserPermission()
		{
			return true;
		}

		private string GetTitleText()
		{
			string titleKey = "NOTIF_Default_Title";
			if(TextManager.GetHasMessage(titleKey))
				return TextManager.Msg(titleKey);

			// With no localized title, the raw key itself is shown as the title.
			return titleKey;
		}

		private void CancelNotifications(int fromId, int toId)
		{
			for(int i=fromId; i<=toId; ++i)
			{
				CancelScheduledLocalNotification(i);
			}
		}

		private string ConvertUserInfoToJson(Dictionary<string, string> userInfo)
		{
			string s = "{}";
			if(userInfo != null)
			s = ZALVATIAJson.ToJson(userInfo, ZALVATIAJson.JsonLib.FastJson);
			return s;
		}

		private Dictionary<string, string> ConvertJsonToUserInfo(string json)
		{
			Dictionary<string, string> d = null;
			try
			{
				if(!string.IsNullOrEmpty(json))
				{
					d = ZALVATIAJson.ToObject<Dictionary<string, string>>(json, ZALVATIAJson.JsonLib.FastJson);
				}
			}
			catch(System.Exception e)
			{
				// Parse failures return null, and the notification is ignored.
				if(mgr.androidVerboseDebugLog)
					Debug.Log("[AND] !! Exception !! ConvertJsonToUserInfo : " + e.Message);
			}
			return d;
		}

		private void OnLocalNotificationReceived(string userInfoJson)
		{
			Dictionary<string, string> userInfo = ConvertJsonToUserInfo(userInfoJson);
			if(userInfo != null)
			{
				string refStr = null;
				if(userInfo.TryGetValue("SCHEDREF", out refStr))
				{
					int refInt = 0;
					if(int.TryParse(refStr, out refInt))
					{
						// Only a repeat of the most recently received SCHEDREF is skipped. Because
						// scheduleRef restarts at 1 with each handler, a later run can reuse the
						// same value.
						if(refInt != lastReceivedScheduleRef)
						{
							lastReceivedScheduleRef = refInt;

							// Was the notification processed as a result of resuming the app from the background?
							bool wasResumeFromBackground = false;
							if(mgr.androidVerboseDebugLog)
								Debug.Log("[AND] Received Notification: resumedApp=" + wasResumeFromBackground + "; userInfo=" + userInfoJson);

							mgr.EnqueueZALVATIANotification(ZALVATIANotification.Type.Local, wasResumeFromBackground, userInfo);
						}
					}
				}
			}
		}

		private void SetupDefaultNotifIcons(string smallIcon, string largeIcon)
		{
			if(!string.IsNullOrEmpty(smallIcon))
				smallNotifIcon = smallIcon;
			else
				smallNotifIcon = null;

			if(!string.IsNullOrEmpty(largeIcon))
				largeNotifIcon = largeIcon;
			else
				largeNotifIcon = null;
		}


		private sealed class NID
		{
			int nextID = 0;
			int lastUsedID = -1;

			public NID() { }


			public int GetNextID()
			{
				// Post-increment: the first call returns 0 and leaves nextID at 1.
				int result = nextID++;
				lastUsedID = result;
				// Only lastUsedID is persisted. nextID starts at 0 again in every process, while
				// the saved lastUsedID still covers older IDs for cancellation.
				Save();

				return result;
			}

			public int GetLastUsedID()
			{
				// After a restart, this picks up the value saved by the previous run, so
				// cancel-all still reaches IDs scheduled before the app was killed.
				if(lastUsedID == -1) Load();
				return lastUsedID;
			}

			public void ResetID()
			{
				nextID = 0;
				lastUsedID = -1;
				Save();
			}



			private void Save()
			{
				PlayerPrefs.SetInt("LastUsedNID", lastUsedID);
				PlayerPrefs.Save();
			}

			private void Load()
			{
				// -1 if currently unset (key not found)
				lastUsedID = PlayerPrefs.GetInt("LastUsedNID", -1);
			}

		}


		private int GetNextScheduleRef() { return scheduleRef++; }
		private int scheduleRef = 1;
		private int lastReceivedScheduleRef = -1;
		private NID nidFactory = new NID();
	}


}
