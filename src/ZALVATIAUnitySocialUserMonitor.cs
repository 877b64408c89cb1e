/*
 * Watches for the signed-in social account to change and, when the menus are idle, asks for that
 * account's profile permutation, showing a dialog for values 4, 5 and 7 that can end in a silent
 * restart. The user-changed listener only records a pending ID; Update then moves through
 * CheckForUserChange, WaitProfilePermutationResult and WaitingDialogComplete, with one step per
 * frame. Query IDs tie each reply to the request that asked for it: every reset bumps
 * currentQueryID, so late replies are dropped. Permutations 3 and 6 are remembered between
 * sessions as a GetD5 value under the PlayerPrefs key "Perm36". A static helper starts social
 * sign-in after waiting for any tutorial dialog.
 */
using ZALVATIA;
using static ZALVATIA.EventSet;
using System;
using System.Collections;
using UnityEngine;

public sealed class ZALVATIAUnitySocialUserMonitor : MonoBehaviour
{
	/// <summary>
	/// Stages of the Update state machine. Once in WaitingToRestartApp, Update does nothing and new
	/// users are ignored until OnBeginBoot resets the stages.
	/// </summary>
	private enum CheckStage : int
	{
		CheckForUserChange,
		WaitProfilePermutationResult,
		WaitingDialogComplete,
		WaitingToRestartApp,
	}

	/// <summary>
	/// None means a dialog is still open; Restart leads to a silent restart and Continue returns to
	/// checking.
	/// </summary>
	private enum DialogResult : int
	{
		None,
		Continue,
		Restart,
	}

	/// <summary>
	/// The lambda is kept so that RemoveListeners can pass the same delegate instance it
	/// registered.
	/// </summary>
	private EventDelegate onBeginBootDel;

	private ZALVATIAUnitySocialUserMonitor.CheckStage checkStage;

	private bool gotServerResult;

	private ZALVATIAUnitySocialUserMonitor.DialogResult gotDialogResult;

	/// <summary>
	/// Set when a user change arrives while the login handler is executing.
	/// CanQueryProfilePermutation may then drop the pending user instead of querying.
	/// </summary>
	private bool gotNewUserWhileLoggingIn;

	/// <summary>
	/// Copied from currentQueryID when a query is sent. A reply counts only while the two still
	/// match.
	/// </summary>
	private int issuedQueryID;

	private int currentQueryID;

	/// <summary>
	/// Written by OnAuthenticatedUserChanged and moved into workingUserID when a query starts.
	/// Empty means nothing is waiting.
	/// </summary>
	private string pendingUserID = string.Empty;

	private string workingUserID = string.Empty;

	/// <summary>
	/// The stages are reset and the pending ID cleared before the listeners are added, so a user ID
	/// that arrives through a callback is not wiped.
	/// </summary>
	private void Start()
	{
		this.ResetStates();
		this.ResetPendingUserID();
		this.AddListeners();
	}

	private void OnDestroy()
	{
		this.RemoveListeners();
	}

	private void Update()
	{
		// A new user or a bumped query ID during a wait discards the query in flight. The pending
		// ID survives the reset, so the next CheckForUserChange pass picks it up.
		if (!this.IsStateStillValid())
		{
			this.ResetStates();
		}
		switch (this.checkStage)
		{
		case ZALVATIAUnitySocialUserMonitor.CheckStage.CheckForUserChange:
			if (this.HasValidPendingUserID() && this.CanQueryProfilePermutation())
			{
				this.RequestQueryProfilePermutation();
				this.SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage.WaitProfilePermutationResult);
			}
			break;
		case ZALVATIAUnitySocialUserMonitor.CheckStage.WaitProfilePermutationResult:
			if (this.HasResultArrived() && this.CanProcessProfilePermutationResult())
			{
				// Only permutations 4, 5 and 7 open a dialog; any other value goes straight back
				// to checking.
				bool dialogShown = this.ResolveProfilePermutationResult();
				if (dialogShown)
				{
					this.SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage.WaitingDialogComplete);
				}
				else
				{
					this.SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage.CheckForUserChange);
				}
			}
			break;
		case ZALVATIAUnitySocialUserMonitor.CheckStage.WaitingDialogComplete:
			if (this.HasDialogResultArrived())
			{
				if (this.gotDialogResult == ZALVATIAUnitySocialUserMonitor.DialogResult.Restart)
				{
					// The monitor parks in WaitingToRestartApp after requesting the restart, so no
					// further checks run.
					ServerErrorHandler.SilentRestart();
					this.SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage.WaitingToRestartApp);
				}
				else
				{
					this.SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage.CheckForUserChange);
				}
			}
			break;
		case ZALVATIAUnitySocialUserMonitor.CheckStage.WaitingToRestartApp:
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// RequestQueryProfilePermutation empties pendingUserID, so a non-empty value while waiting
	/// means another user arrived after the query was sent.
	/// </summary>
	private bool IsStateStillValid()
	{
		if (this.checkStage == ZALVATIAUnitySocialUserMonitor.CheckStage.WaitProfilePermutationResult)
		{
			if (this.issuedQueryID != this.currentQueryID)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(this.pendingUserID))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Incrementing currentQueryID makes any reply still outstanding fail the issuedQueryID check.
	/// pendingUserID is deliberately left alone.
	/// </summary>
	private void ResetStates()
	{
		this.workingUserID = string.Empty;
		this.currentQueryID++;
		this.gotServerResult = false;
		this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.None;
		this.gotNewUserWhileLoggingIn = false;
		this.checkStage = ZALVATIAUnitySocialUserMonitor.CheckStage.CheckForUserChange;
	}

	private void ResetPendingUserID()
	{
		this.pendingUserID = string.Empty;
	}

	/// <summary>
	/// Entering CheckForUserChange always goes through ResetStates, which clears workingUserID and
	/// both result flags.
	/// </summary>
	private void SetNextStage(ZALVATIAUnitySocialUserMonitor.CheckStage newStage)
	{
		if (newStage == ZALVATIAUnitySocialUserMonitor.CheckStage.CheckForUserChange)
		{
			this.ResetStates();
		}
		this.checkStage = newStage;
	}

	private bool HasValidPendingUserID()
	{
		return !string.IsNullOrEmpty(this.pendingUserID);
	}

	/// <summary>
	/// Each guard requires the menus to be idle: no restart flagged, no modal, main menu or
	/// options, profile manager free, no sign-in or login handler running, and an empty server
	/// queue.
	/// </summary>
	private bool CanQueryProfilePermutation()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			return false;
		}
		if (GameFlowController.ForceRestart || GameFlowController.NotifyRestart)
		{
			return false;
		}
		if (UIRoot.IsModalActive())
		{
			return false;
		}
		if (!this.IsValidMenuMode())
		{
			return false;
		}
		if (!MonoSingletonAuto<ProfileManager>.ValidInstance() || !MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest())
		{
			return false;
		}
		if (!MonoSingleton<ZALVATIAUnitySocialHelper>.ValidInstance(false) || MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsSigningIn())
		{
			return false;
		}
		if (MonoSingletonAuto<ProfileManager>.Instance.IsLoginHandlerExecuting())
		{
			return false;
		}
		if (MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
		{
			return false;
		}
		// Discards the pending user rather than deferring it, so that change is never queried.
		if (this.gotNewUserWhileLoggingIn && MonoSingletonAuto<ProfileManager>.Instance.DoesProfilePermutationInferSocialAccount())
		{
			this.pendingUserID = string.Empty;
			return false;
		}
		return true;
	}

	private bool IsValidMenuMode()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			return false;
		}
		MenuController.MenuModes mode = MenuController.GetMode();
		return mode == MenuController.MenuModes.mainMenu || mode == MenuController.MenuModes.options;
	}

	/// <summary>
	/// issuedQueryID is set before either branch because the cached branch calls
	/// OnQueryProfilePermutationArrived synchronously, and that call must see matching IDs.
	/// </summary>
	private void RequestQueryProfilePermutation()
	{
		this.gotServerResult = false;
		this.issuedQueryID = this.currentQueryID;
		this.workingUserID = this.pendingUserID;
		this.pendingUserID = string.Empty;
		int profilePermutation = MonoSingletonAuto<ProfileManager>.Instance.ProfilePermutation;
		int cachedProfilePermutation = this.GetCachedProfilePermutation(profilePermutation, this.workingUserID);
		// On a cache hit the value is written straight into ProfileManager and no server request
		// is sent.
		if (cachedProfilePermutation != -1)
		{
			MonoSingletonAuto<ProfileManager>.Instance.ProfilePermutation = cachedProfilePermutation;
			this.OnQueryProfilePermutationArrived(false);
		}
		else
		{
			string loginHandlerAuthProvider = MonoSingletonAuto<ProfileManager>.Instance.GetLoginHandlerAuthProvider();
			MonoSingletonAuto<ProfileManager>.Instance.RequestQueryGameCentre2(this.workingUserID, loginHandlerAuthProvider, new ServerDataManager.ServerResponseDel(this.OnQueryProfilePermutationArrived));
		}
	}

	private bool HasResultArrived()
	{
		return this.gotServerResult;
	}

	private bool HasDialogResultArrived()
	{
		return this.gotDialogResult != ZALVATIAUnitySocialUserMonitor.DialogResult.None;
	}

	/// <summary>
	/// workingUserID is empty after any reset, so a result belonging to an abandoned query is never
	/// processed.
	/// </summary>
	private bool CanProcessProfilePermutationResult()
	{
		if (string.IsNullOrEmpty(this.workingUserID))
		{
			return false;
		}
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			return false;
		}
		if (GameFlowController.ForceRestart || GameFlowController.NotifyRestart)
		{
			return false;
		}
		if (UIRoot.IsModalActive())
		{
			return false;
		}
		if (!this.IsValidMenuMode())
		{
			return false;
		}
		if (!MonoSingletonAuto<ProfileManager>.ValidInstance())
		{
			return false;
		}
		return true;
	}

	private bool ResolveProfilePermutationResult()
	{
		int profilePermutation = MonoSingletonAuto<ProfileManager>.Instance.ProfilePermutation;
		// Every processed result overwrites the "Perm36" entry, including results that are not 3
		// or 6.
		this.CacheProfilePermutation(profilePermutation, this.workingUserID);
		Debug.Log("[ZALVATIAUnitySocialUserMonitor] Processing user change (" + this.workingUserID + ") profile permutation= " + profilePermutation);
		bool dialogShown;
		switch (profilePermutation)
		{
		case 4:
			dialogShown = true;
			this.ShowProfileError4Dialog(ProfileManager.LoginHandlerUnitySocial.LoginParams);
			break;
		case 5:
			dialogShown = true;
			this.ShowProfileError5Dialog(ProfileManager.LoginHandlerUnitySocial.LoginParams);
			break;
		case 7:
			dialogShown = true;
			this.ShowProfileError7Dialog(ProfileManager.LoginHandlerUnitySocial.LoginParams);
			break;
		default:
			dialogShown = false;
			break;
		}
		return dialogShown;
	}

	/// <summary>
	/// Returns a permutation to use without asking the server, or -1 to query it. Example: with an
	/// empty authID and perm 1, it returns 1. With an empty authID and perm 3, it returns -1. With
	/// authID "u" and perm 2, it returns 6 when the stored "Perm36" string equals
	/// GetD5("provider:u"). Otherwise it returns -1.
	/// </summary>
	private int GetCachedProfilePermutation(int perm, string authID)
	{
		if (string.IsNullOrEmpty(authID))
		{
			if (perm == 1 || perm == 2)
			{
				return perm;
			}
			return -1;
		}
		else if (perm == 2 || perm == 3 || perm == 6)
		{
			if (PlayerPrefsHelper.ContainsKey("Perm36"))
			{
				string loginHandlerAuthProvider = MonoSingletonAuto<ProfileManager>.Instance.GetLoginHandlerAuthProvider();
				string providerAuthID = string.Format("{0}:{1}", loginHandlerAuthProvider, authID);
				string hash = ServerDataManager.GetD5(providerAuthID);
				string storedHash = PlayerPrefsHelper.ReadString("Perm36", string.Empty);
				if (hash == storedHash)
				{
					Debug.Log(string.Concat(new object[]
					{
						"[ZALVATIAUnitySocialUserMonitor] GetCachedProfilePermutation: perm=",
						perm,
						"; authID=",
						authID,
						"; hash=",
						hash,
						"; result=6"
					}));
					return 6;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Stores GetD5 of "provider:authID" only for perm 3 or 6 with a non-empty authID. Every other
	/// case stores an empty string, which replaces any earlier value. PlayerPrefs.Save writes it
	/// out at once.
	/// </summary>
	private void CacheProfilePermutation(int perm, string authID)
	{
		string hash = string.Empty;
		if (!string.IsNullOrEmpty(authID))
		{
			if (perm == 3 || perm == 6)
			{
				string loginHandlerAuthProvider = MonoSingletonAuto<ProfileManager>.Instance.GetLoginHandlerAuthProvider();
				string providerAuthID = string.Format("{0}:{1}", loginHandlerAuthProvider, authID);
				hash = ServerDataManager.GetD5(providerAuthID);
			}
		}
		PlayerPrefsHelper.WriteString("Perm36", hash);
		PlayerPrefs.Save();
		Debug.Log(string.Concat(new object[]
		{
			"[ZALVATIAUnitySocialUserMonitor] CacheProfilePermutation: perm=",
			perm,
			"; authID=",
			authID,
			"; Perm36Hash=",
			hash
		}));
	}

	/// <summary>
	/// Perm -1 with an empty ID takes the path that stores an empty string.
	/// </summary>
	public void InvalidateProfilePermutationCache()
	{
		this.CacheProfilePermutation(-1, string.Empty);
	}

	/// <summary>
	/// The dialog has a single button, so both the button (0) and the close action (-1) mark the
	/// error as notified and request a restart.
	/// </summary>
	private void ShowProfileError4Dialog(ProfileManager.LoginHandlerUnitySocial.Params p)
	{
		this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.None;
		this.ShowAndWaitDialog1(p.profError4Title, p.profError4Body, p.profError4Btn1, delegate(int btn)
		{
			MonoSingletonAuto<ProfileManager>.Instance.ProfileError4Notified = true;
			this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.Restart;
		});
	}

	private void ShowProfileError5Dialog(ProfileManager.LoginHandlerUnitySocial.Params p)
	{
		this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.None;
		// The sequence runs as a coroutine on MenuController, and its callback sets
		// gotDialogResult later on. Button 0 restarts; 1, or -1 mapped to 1, continues.
		MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowProfileError5DialogAsync(p, delegate(int btn)
		{
			if (btn == -1)
			{
				btn = 1;
			}
			if (btn == 0)
			{
				MonoSingletonAuto<ProfileManager>.Instance.ProfileError5Notified = true;
				this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.Restart;
			}
			else
			{
				this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.Continue;
			}
		}));
	}

	private void ShowProfileError7Dialog(ProfileManager.LoginHandlerUnitySocial.Params p)
	{
		this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.None;
		this.ShowAndWaitDialog1(p.profError7Title, p.profError7Body, p.profError7Btn1, delegate(int btn)
		{
			MonoSingletonAuto<ProfileManager>.Instance.ProfileError7Notified = true;
			this.gotDialogResult = ZALVATIAUnitySocialUserMonitor.DialogResult.Restart;
		});
	}

	/// <summary>
	/// Example: pressing 0 and then 0 again in the confirmation gives 0, which leads to a restart.
	/// Pressing 0 and then 1, or pressing 1 first, shows the advisory dialog and gives 1. A close
	/// (-1) at either step also leads to the advisory dialog.
	/// </summary>
	private IEnumerator ShowProfileError5DialogAsync(ProfileManager.LoginHandlerUnitySocial.Params p, Action<int> del)
	{
		int chosenButton = 0;
		// Yielding the Coroutine returned by ShowAndWaitDialog2 suspends this sequence until that
		// nested dialog coroutine has finished.
		yield return this.ShowAndWaitDialog2(p.profError5Title, p.profError5Body, p.profError5Btn1, p.profError5Btn2, delegate(int btn)
		{
			chosenButton = btn;
		});
		if (chosenButton == 0)
		{
			yield return this.ShowAndWaitDialog2(p.profError5AgainTitle, p.profError5AgainBody, p.profError5AgainBtn1, p.profError5AgainBtn2, delegate(int btn)
			{
				chosenButton = btn;
			});
		}
		if (chosenButton == 1 || chosenButton == -1)
		{
			yield return this.ShowAndWaitDialog1(p.profError5AdviseTitle, p.profError5AdviseBody, p.profError5AdviseBtn1, delegate(int btn)
			{
				chosenButton = 1;
			});
		}
		if (del != null)
		{
			del(chosenButton);
		}
	}

	private Coroutine ShowAndWaitDialog1(string title, string body, string btn1, Action<int> del)
	{
		return MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowDialog1Async(title, body, btn1, del));
	}

	/// <summary>
	/// Resumes only after the button callback has fired and UIRoot reports no active modal. Only
	/// then does it pass the chosen button code on.
	/// </summary>
	private IEnumerator ShowDialog1Async(string title, string body, string btn1, Action<int> del)
	{
		bool closed = false;
		int chosenButton = 0;
		this.ShowDialog1(title, body, btn1, delegate(int btn)
		{
			chosenButton = btn;
			closed = true;
		});
		while (!closed || UIRoot.IsModalActive())
		{
			yield return null;
		}
		if (del != null)
		{
			del(chosenButton);
		}
	}

	/// <summary>
	/// Reports 0 for the action button and -1 for close. When FetchDialog returns null, it reports
	/// -1 at once so that waiting coroutines still finish.
	/// </summary>
	private void ShowDialog1(string title, string body, string btn1, Action<int> del)
	{
		ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
		if (modalGenericDialog != null)
		{
			title = TextManager.Msg(title);
			body = TextManager.Msg(body);
			btn1 = TextManager.Msg(btn1);
			modalGenericDialog.SetCloseHandler(delegate(UIControl x)
			{
				del(-1);
			}, true);
			modalGenericDialog.SetActionHandler(delegate(UIControl x)
			{
				del(0);
			}, true);
			modalGenericDialog.InvokeDialog(title, body, btn1, null, Layers.User_UIBluescreen);
		}
		else
		{
			del(-1);
		}
	}

	private Coroutine ShowAndWaitDialog2(string title, string body, string btn1, string btn2, Action<int> del)
	{
		return MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowDialog2Async(title, body, btn1, btn2, del));
	}

	private IEnumerator ShowDialog2Async(string title, string body, string btn1, string btn2, Action<int> del)
	{
		bool closed = false;
		int chosenButton = 0;
		this.ShowDialog2(title, body, btn1, btn2, delegate(int btn)
		{
			chosenButton = btn;
			closed = true;
		});
		while (!closed || UIRoot.IsModalActive())
		{
			yield return null;
		}
		if (del != null)
		{
			del(chosenButton);
		}
	}

	/// <summary>
	/// Same as ShowDialog1 but with a second button that reports 1.
	/// </summary>
	private void ShowDialog2(string title, string body, string btn1, string btn2, Action<int> del)
	{
		ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
		if (modalGenericDialog != null)
		{
			title = TextManager.Msg(title);
			body = TextManager.Msg(body);
			btn1 = TextManager.Msg(btn1);
			btn2 = TextManager.Msg(btn2);
			modalGenericDialog.SetCloseHandler(delegate(UIControl x)
			{
				del(-1);
			}, true);
			modalGenericDialog.SetActionHandler(delegate(UIControl x)
			{
				del(0);
			}, true);
			modalGenericDialog.SetAction2Handler(delegate(UIControl x)
			{
				del(1);
			}, true);
			modalGenericDialog.InvokeDialog(title, body, btn1, btn2, null, Layers.User_UIBluescreen);
		}
		else
		{
			del(-1);
		}
	}

	private void AddListeners()
	{
		MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.AddUserChangedListener(new ZALVATIAUnitySocialHelper.UserChangedDelegate(this.OnAuthenticatedUserChanged));
		this.onBeginBootDel = delegate(MonoBehaviour obj, EventArgs args)
		{
			this.OnBeginBoot();
		};
		EventManager.AddListener("OnBeginBootFlow", this.onBeginBootDel);
	}

	/// <summary>
	/// Each removal is skipped when its singleton is no longer valid.
	/// </summary>
	private void RemoveListeners()
	{
		if (MonoSingleton<ZALVATIAUnitySocialHelper>.ValidInstance(false))
		{
			MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.RemoveUserChangedListener(new ZALVATIAUnitySocialHelper.UserChangedDelegate(this.OnAuthenticatedUserChanged));
		}
		if (MonoSingletonAuto<EventManager>.ValidInstance() && this.onBeginBootDel != null)
		{
			EventManager.RemoveListener("OnBeginBootFlow", this.onBeginBootDel);
		}
	}

	/// <summary>
	/// Unlike Start, this can run mid-session: it clears the pending user too, and it can take the
	/// monitor out of WaitingToRestartApp.
	/// </summary>
	private void OnBeginBoot()
	{
		this.ResetStates();
		this.ResetPendingUserID();
	}

	/// <summary>
	/// An error clears everything and hands off to ServerErrorHandler. A success counts only if no
	/// reset has happened since the request was sent.
	/// </summary>
	private void OnQueryProfilePermutationArrived(bool error)
	{
		if (error)
		{
			this.ResetStates();
			this.ResetPendingUserID();
			ServerErrorHandler.ProcessServerError();
		}
		else if (this.issuedQueryID == this.currentQueryID)
		{
			this.gotServerResult = true;
		}
	}

	/// <summary>
	/// Runs only on Android. A repeat of the ID already under query becomes empty. Example: while
	/// "A" is being queried, "A" clears the pending ID and "B" replaces it with "B". Only the
	/// latest change is kept.
	/// </summary>
	private void OnAuthenticatedUserChanged(string authID)
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return;
		}
		if (!MonoSingletonAuto<ProfileManager>.ValidInstance())
		{
			return;
		}
		if (this.checkStage == ZALVATIAUnitySocialUserMonitor.CheckStage.WaitingToRestartApp)
		{
			return;
		}
		if (!string.IsNullOrEmpty(authID) && this.workingUserID == authID)
		{
			authID = string.Empty;
		}
		this.pendingUserID = authID;
		// Recorded at arrival time and read later by CanQueryProfilePermutation.
		this.gotNewUserWhileLoggingIn = MonoSingletonAuto<ProfileManager>.Instance.IsLoginHandlerExecuting();
	}

	/// <summary>
	/// Does nothing when no MenuController is available to host the coroutine.
	/// </summary>
	public static void TryStartSocialLogin()
	{
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			MonoSingleton<MenuController>.Instance.StartCoroutine(ZALVATIAUnitySocialUserMonitor.TryStartSocialLogin_Async());
		}
	}

	/// <summary>
	/// Waiting stops once the game leaves the main menu, a restart is flagged or pending, or a
	/// server error dialog is open.
	/// </summary>
	private static bool CanKeepWaitingForSocialLogin()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			return false;
		}
		if (MenuController.GetMode() != MenuController.MenuModes.mainMenu)
		{
			return false;
		}
		if (GameFlowController.ForceRestart || GameFlowController.PendingRestart)
		{
			return false;
		}
		return !ServerErrorHandler.DialogOpen();
	}

	/// <summary>
	/// Gives a tutorial dialog up to 3 seconds of unscaled time to appear, then waits while it
	/// stays open, then signs in. Example: if no tutorial appears, sign-in starts after about 3
	/// seconds; if one appears at 1 second, sign-in starts when it closes. A failing check ends the
	/// coroutine without signing in.
	/// </summary>
	private static IEnumerator TryStartSocialLogin_Async()
	{
		float delay = 3f;
		while (!TutorialDialog.IsActiveCheap() && delay > 0f)
		{
			if (!ZALVATIAUnitySocialUserMonitor.CanKeepWaitingForSocialLogin())
			{
				yield break;
			}
			delay -= Time.unscaledDeltaTime;
			yield return null;
		}
		while (TutorialDialog.IsActiveCheap())
		{
			if (!ZALVATIAUnitySocialUserMonitor.CanKeepWaitingForSocialLogin())
			{
				yield break;
			}
			yield return null;
		}
		MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SignIn(null, ZALVATIAUnitySocialHelper.InitCallbackStage.AfterInitComplete, false);
	}
}
