using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;


/// <summary>
/// Wraps Unity Social and Google Play Games for sign-in, leaderboards and achievements; friendly
/// IDs are remapped to platform IDs from "friendly=internal" strings.
/// </summary>
public class ZALVATIAUnitySocialHelper : MonoSingleton<ZALVATIAUnitySocialHelper>
{
    /// <summary>
    /// Flag values so that several features can be combined in one inspector mask field.
    /// </summary>
    public enum GameCenterFeatures
    {
        Leaderboards = 0x01,
        Achievements = 0x02
    }

    public enum GooglePlayFeatures
    {
        Leaderboards = 0x01,
        Achievements = 0x02
    }

    public enum GameCircleFeatures
    {
        Leaderboards = 0x01,
        Achievements = 0x02,
        Whispersync = 0x04,
    }

    public enum InitCallbackStage
    {
        /// <summary>
        /// Decides whether the sign-in callback fires straight after authentication or only after
        /// achievements have loaded.
        /// </summary>
        AfterUserAuthenticate,
        AfterInitComplete,
    }

    public delegate void LoginDelegate( bool isAuthenticated, bool authTimeout, string authID );
    public delegate void UserChangedDelegate( string authID );
    public delegate void ReportScoreDelegate( bool success );


    #region Class-Internal constants
    // NOTE - code currently doesn't handle exceeding these max amounts
    private const int MaxSupportedAchievements = 32;
    private const int MaxSupportedLeaderboards = 16;
    #endregion

    #region Rover-specific variables
    IAchievement[] achievements = null;
    #endregion

    #region Implementation-specific variables
    /// <summary>
    /// Set only once the platform is activated in Start; InitAsync and Update wait for it.
    /// </summary>
    private volatile bool singletonReady = false;
    private string authID = string.Empty;
    /// <summary>
    /// Last user ID that listeners were told about; comparing against it is how login, logout and
    /// account switches are detected.
    /// </summary>
    private string lastKnownAuthID = string.Empty;
    #endregion

    #region Callbacks
    private event UserChangedDelegate userChangedListeners;
    #endregion

    #region Internal Configuration
    // GameCenter
    public string[] gameCenterLeaderboards = null;
    public string[] gameCenterAchievements = null;

    // Google Play
    public string[] googleLeaderboards = null;
    public string[] googleAchievements = null;

    // GameCircle
    public string[] amazonLeaderboards = null;
    public string[] amazonAchievements = null;

    // Internal use
    Dictionary<string, string> achievementIDRemap = new Dictionary<string, string>(MaxSupportedAchievements);
    Dictionary<string, string> leaderboardIDRemap = new Dictionary<string, string>(MaxSupportedLeaderboards);

    // State tracking
    private volatile bool isSigningIn = false;
    private LoginDelegate userLoginDelegate = null;

    /// <summary>
    /// Cleared after a successful sign-in, or at once when the attempt is not silent.
    /// </summary>
    private volatile bool isFirstTimeSignIn = true;         // Tells us whether, when we try a silent sign-in, we had to perform a full user+password login and show UI (etc.)

    // Not exposing these - for now they're only used internally
    bool usesLeaderboards = true;
    bool usesAchievements = true;
    bool usesWhispersync = false;

    /// <summary>
    /// Start reads these masks; with the default 0, leaderboards and achievements are both switched
    /// off.
    /// </summary>
    [EnumMaskField(typeof(GameCenterFeatures))] public GameCenterFeatures gameCenterFeatures = 0;
    [EnumMaskField(typeof(GooglePlayFeatures))] public GooglePlayFeatures googlePlayFeatures = 0;
    [EnumMaskField(typeof(GameCircleFeatures))] public GameCircleFeatures gameCircleFeatures = 0;
    #endregion

    #region Main loop functions

    void Start()
    {
        // Features must be parsed before the platform is marked ready, so nothing queries the
        // flags before they are set.
        ParsePlatformFeatures();
        InitialisePlatform();
    }

    void Update()
    {
        // This function kept in Update() as it's possible that our singleton has been marked as ready before any
        // of the other objects in the scene have had their Awake() and Start() called. As such, we don't want
        // other things checking the logged in status and we have to update/notify them
        if (singletonReady)
        {
            CheckLoginStatusChange();
        }
    }
    #endregion

    #region User Account API
    // Determines whether the user has been authenticated by the platform
    public bool IsUserAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    // Returns the Platform-specific authenticated user ID (like PlayerID), or String.Empty if not authenticated
    public string GetUserID()
    {
        if (!IsUserAuthenticated())
        {
            return string.Empty;    // no user logged in, so we can't return a valid userID
        }

        return authID;
    }

    // Returns whether a SignIn() attempt is in progress
    public bool IsSigningIn()
    {
        return isSigningIn;
    }

    // Returns whether the current user has been logged in since the app was launched, or since the last SignOut() call
    public bool IsFirstTimeSignIn()
    {
        return isFirstTimeSignIn;
    }

    // Returns whether a silent sign in is supported (especially useful for determining whether the sign-in is likely to trigger visible UI)
    public bool CanSilentSignIn()
    {
        return true;
    }

    // Ends a player session (forces them to log in again before using any GC-related features)
    public void SignOut()
    {
        ((PlayGamesPlatform)Social.Active).SignOut();
        // Clearing authID here does not notify listeners; they hear of the logout on the next
        // Update, once lastKnownAuthID differs.
        authID = string.Empty;  // immediately set as logged out so our loop detects the change
    }
    #endregion

    /// <summary>
    /// Overwrites any delegate from a sign-in already in progress, so only the latest caller is
    /// called back.
    /// </summary>
    public void SignIn( LoginDelegate del = null, InitCallbackStage callbackAtStage = InitCallbackStage.AfterInitComplete, bool forceSignInPage = false )
    {
        isSigningIn = true;
        userLoginDelegate = del;

        StartCoroutine(InitAsync(OnSignInComplete, callbackAtStage, false, forceSignInPage));
    }

    public void TrySilentSignIn( LoginDelegate del = null, InitCallbackStage callbackAtStage = InitCallbackStage.AfterInitComplete, bool forceSignInPage = false )
    {
        isSigningIn = true;
        userLoginDelegate = del;

        StartCoroutine(InitAsync(OnSignInComplete, callbackAtStage, true, forceSignInPage));
    }

    /// <summary>
    /// The state is cleared even when no delegate was given, so IsSigningIn() goes false once the
    /// attempt ends.
    /// </summary>
    void OnSignInComplete( bool isAuthenticated, bool authTimeout, string authID )
    {
        if (userLoginDelegate != null)
        {
            userLoginDelegate(isAuthenticated, authTimeout, authID);
        }

        isSigningIn = false;
        userLoginDelegate = null;
    }

    // Initializes the internal structures, and optionally authenticates the current GC-like user for use with leaderboards and achievements
    IEnumerator InitAsync( LoginDelegate del, InitCallbackStage callbackAtStage, bool trySilentSignIn, bool forceSignInPage )
    {
        // If we can't perform a silent sign in, the user will have to go through a full login and see UI
        if (!(trySilentSignIn && CanSilentSignIn()))
        {
            this.isFirstTimeSignIn = false;
        }

        // Sign-in may be requested before Start has run; this yields until the platform is
        // activated.
        while (!singletonReady)
            yield return null;  // Wait until our singleton class is set up

        // Check to see if we were able to sign in immediately
        if (IsUserAuthenticated())
        {
            // A user who is already authenticated is reported at once, whatever the callback
            // stage, and achievements are not reloaded.
            authID = Social.localUser.id ?? string.Empty;

            // Notify the user that we've finished logging them in
            if (del != null)
            {
                del(true, false, authID);
            }

            yield break;
        }

        bool authComplete = false;
        bool authError = false;

        // If we're not offering a silent login, just go straight to Authenticate
        if (trySilentSignIn && CanSilentSignIn())
        {
            ((PlayGamesPlatform)Social.Active).Authenticate((bool success) =>
            {
                Debug.Log("[ZALVATIAUnitySocialHelper] Social.localUser.Authenticate done; success=" + (success ? "SUCCESS" : "FAIL"));

                authError = !success;
                authComplete = true;
            }, true);
        }
        else
        {
            Social.localUser.Authenticate((bool success) =>
            {
                Debug.Log("[ZALVATIAUnitySocialHelper] Social.localUser.Authenticate done; success=" + (success ? "SUCCESS" : "FAIL"));

                authError = !success;
                authComplete = true;
            });
        }

        bool authTimeout = false;

        // If authentication isn't complete, our user is possibly in the process of logging in at the moment, 
        // so we should wait before finishing (this should occur when the game is launched, with Google Play
        // already logged in - the SDK will tell the user has been logged in, but it'll still be in-progress
        // checking stuff).
        // Note: In Unity 5.x 9p1, outdated, if Internet connection lost, this never completed; added unscaled
        // time-in-seconds forced timeout to ensure progression, rather than infinite Connection Quality circle
        // on UI. Set higher than Native constant (30 seconds) to allow time, and actually cause a result
        float authTimer = 0f;
        // Unscaled time is used so a paused timeScale cannot stall the timeout. Example: at 60 fps
        // this is about 2100 frames before giving up.
        while (!authComplete && authTimer <= 35f)
        {
            yield return null;
            authTimer += Time.unscaledDeltaTime;
        }

        // If for whatever reason we timed out, make sure we flag the user as logged out
        if (!authComplete)
        {
            Debug.LogWarning("[ZALVATIAUnitySocialHelper] User Authentication forced timeout");
            authError   = true;
            authTimeout = true;
        }

        // If we got back an error, just notify the caller and return
        if (authError)
        {
            Debug.LogWarning("[ZALVATIAUnitySocialHelper] User Authentication failed");
            authID = string.Empty;

            // Notify the user that we've done processing their sign-in request; login failed though (false passed as result)
            if (del != null)
            {
                // Here authError is always true, so this reports false.
                del(!authError, authTimeout, authID);
            }

            yield break;
        }

        // On success, do next operation
        this.isFirstTimeSignIn = false;
        authID = Social.localUser.id ?? string.Empty;

        // With AfterUserAuthenticate, the delegate can run before the achievement cache is filled.
        if (callbackAtStage == InitCallbackStage.AfterUserAuthenticate)
        {
            // Notify the user that we've done processing their sign-in request
            if (del != null)
            {
                del(!authError, false, authID);
            }
        }

        // To get achievements working after the login flow changed, we need to explicitly call LoadAchievements, 
        // otherwise they wouldn't show as unlocked in UI. Also, 'completed' is the correct field to check.
        if (usesAchievements)
        {
            bool acvLoaded = false;
            LoadAchievements((IAchievement[] achievements) =>
            {
                acvLoaded = true;

                ProcessLoadedAchievements(achievements);
            });

            // Waits with no timeout; if LoadAchievements never calls back, an AfterInitComplete
            // delegate is never invoked.
            while (!acvLoaded)
            {
                yield return null;
            }
        }

        if (callbackAtStage == InitCallbackStage.AfterInitComplete)
        {
            // Notify the user that we've done processing their sign-in request
            if (del != null)
            {
                del(!authError, false, authID);
            }
        }
    }

    #region User Events
    // Allows the caller to provide delegates to be entered into a chain of listeners for login status change notifications
    public void AddUserChangedListener( UserChangedDelegate del )
    {
        userChangedListeners += del;
    }

    // Removes the previously provided delegate from the collection of login status change notifications
    public void RemoveUserChangedListener( UserChangedDelegate del )
    {
        userChangedListeners -= del;
    }

    // Checks for changes in the logged in user ID (logging in & logging out, as well as account switching)
    void CheckLoginStatusChange()
    {
        // Logged-out and unknown IDs both become an empty string, so the two are treated as the
        // same state.
        bool authenticated  = IsUserAuthenticated();
        string newID        = string.Empty;

        if (authenticated)
        {
            newID = Social.localUser.id ?? string.Empty;
        }

        bool changed = !string.Equals(newID, lastKnownAuthID);
        // if our authenticated user ID is different to our locally cached auth ID, notify any listeners
        if (changed)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] User Changed: authenticated= " + authenticated + "; authID= "
                      + (string.IsNullOrEmpty(lastKnownAuthID) ? "none" : lastKnownAuthID) + " -> "
                      + (string.IsNullOrEmpty(newID) ? "none" : newID));

            // Both fields are updated before listeners run, so a listener that calls GetUserID()
            // sees the new ID.
            authID = lastKnownAuthID = newID;

            if (userChangedListeners != null)
                userChangedListeners(newID);
        }
    }
    #endregion

    #region Leaderboard API
    // Shows the GameCenter leaderboard UI
    public void ShowLeaderboardUI()
    {
        if (!usesLeaderboards)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Leaderboard feature not enabled for this platform");
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't show leaderboard - user not authenticated");
            return;
        }

        Social.ShowLeaderboardUI();
    }

    // Shows the GameCenter leaderboard UI with the correct category visible to the user (if the ID is mapped to a valid leaderboard)
    public void ShowLeaderboardUI( string leaderboardID )
    {
        if (!usesLeaderboards)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Leaderboard feature not enabled for this platform");
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't show leaderboard - user not authenticated");
            return;
        }

        // An empty ID shows the general leaderboard list instead of one board.
        if (string.IsNullOrEmpty(leaderboardID))
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            string remappedID = GetInternalLeaderboardID(leaderboardID);

#pragma warning disable 612, 618

            PlayGamesPlatform.Instance.ShowLeaderboardUI(remappedID);            

#pragma warning restore 612, 618
        }
    }

    // Enters a new score entry in the specified Leaderboard - optionally receive a notification as to whether the operation succeeded (this may take several seconds)
    public void ReportScore( long score, string leaderboardID, ReportScoreDelegate del = null )
    {
        if (!usesLeaderboards)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Leaderboard feature not enabled for this platform");
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't report score - user not authenticated");

            // Notify the user of the failure
            if (del != null)
            {
                del(false);
            }

            return;
        }

        string remappedID = GetInternalLeaderboardID(leaderboardID);
        Debug.Log("[ZALVATIAUnitySocialHelper] Reporting score " + score + " on leaderboard " + leaderboardID + " (" + remappedID + ")");

        // The callback may arrive several seconds later; if not authenticated, del(false) is
        // called synchronously above.
        Social.ReportScore(score, remappedID, (success) =>
            {
                Debug.Log(success ? "[ZALVATIAUnitySocialHelper] Reported score successfully" : "[ZALVATIAUnitySocialHelper] Failed to report score");

                // Notify the user of the result of the operation
                if (del != null)
                {
                    del(success);
                }
            });
    }

    // Retrieves the Internal Leaderboard ID (for accessing a platform-specific Leaderboard) for a Friendly-Name version
    string GetInternalLeaderboardID( string friendlyID )
    {
        // The table is built lazily, but an empty config leaves it empty, so it is rebuilt on
        // every lookup.
        if (leaderboardIDRemap.Count == 0)
        {
            BuildLeaderboardIDRemapTable();
        }

        string id = string.Empty;
        if (leaderboardIDRemap.TryGetValue(friendlyID, out id))
        {
            return id;
        }
        // IDs with no mapping pass through unchanged, so platform IDs can be used directly.
        return friendlyID;
    }

    // Builds the lookup table that relates the Friendly IDs (don't change between platforms) to the Internal IDs (platform-dependent)
    void BuildLeaderboardIDRemapTable()
    {
        leaderboardIDRemap.Clear();

        string[] leaderboardsOnCurrentPlatform = googleLeaderboards;

        if (leaderboardsOnCurrentPlatform == null || leaderboardsOnCurrentPlatform.Length == 0)
        {
            return;
        }

        // Only the part after the first '=' is kept ("a=b=c" maps a to b); entries without '=' are
        // skipped. A repeated friendly ID makes Dictionary.Add throw.
        foreach (string kvPair in leaderboardsOnCurrentPlatform)
        {
            // Split on the equals sign; first string is friendly ID, second is internal ID
            string[] splitKV = kvPair.Split(new char[]{ '=' });
            if (splitKV != null && splitKV.Length >= 2)
            {
                leaderboardIDRemap.Add(splitKV[0], splitKV[1]);
            }
        }
    }

    public void SetLeaderboardRemaps( string[] currentPlatformRemaps )
    {
        googleLeaderboards = currentPlatformRemaps;

        // rebuild our internal remap table
        BuildLeaderboardIDRemapTable();
    }

    /// <summary>
    /// The Game Center and Amazon arrays are stored, but only the Google array feeds the table.
    /// </summary>
    public void SetLeaderboardRemaps( string[] gameCenter, string[] google, string[] amazon )
    {
        gameCenterLeaderboards = gameCenter;
        googleLeaderboards = google;
        amazonLeaderboards = amazon;

        // rebuild our internal remap table
        BuildLeaderboardIDRemapTable();
    }
    #endregion

    #region Achievements API
    // Shows the platform-supplied Achievements UI
    public void ShowAchievementUI()
    {
        if (!usesAchievements)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Achievement feature not enabled for this platform");
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't achievement UI - user not authenticated");
            return;
        }

        Social.ShowAchievementsUI();
    }

    // Unlocks an existing achievement
    public void UnlockAchievement( string achievementID )
    {
        if (!usesAchievements)
        {
            return;
        }

        // 100 takes the branch below that skips the division, so it is reported as 100 and not 1.
        ReportAchievementProgress(achievementID, 100.0d);
    }

    // Reports achievement progress, using the current value and the maximum number of steps/points/something required to complete the achievement (which is generally only used in iOS; or if using GPGS
    // incremental achievements, of which we don't currently support one at least).
    public void ReportAchievementProgress( string achievementID, int currentStepValue, int maxStepValue )
    {
        if (!usesAchievements)
        {
            return;
        }

        // clamp our values to something valid
        currentStepValue = Mathf.Clamp(currentStepValue, 0, maxStepValue);

        // Technically, we should roll the raw int percent into a 0-1 double here.
        double stepPercent = 0.0d;
        if (maxStepValue > 0)
        {
            // Example: 3 of 4 steps gives 0.75, then 75 after the scaling below.
            stepPercent = currentStepValue / (double)maxStepValue;
        }

        // This actually operates on Integral values (0 to 100); we convert back later
        stepPercent *= (double)100.0d;
        ReportAchievementProgress(achievementID, stepPercent);
    }
    
    // Reports achievement progress, using a 0-100 representation of Completed Percent (0.0% to 100.0%) - Called by above Internal Report
    // This DOES NOT currently support handling any of GPGS' IncrementalAchievement feature. Some work (but not much) to support this was started - e.g. IncrementAchievement() function, and 
    // iOS doesn't have an equivalent.
    public void ReportAchievementProgress( string achievementID, double progressCompleted )
    {
        if (!usesAchievements)
        {
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't update achievement - user not authenticated");
            return;
        }

        string remappedID = GetInternalAchievementID(achievementID);
        // Checked against the cached achievement list, so if the cache has not loaded yet the
        // report is still sent.
        if (IsAchievementComplete(remappedID))
        {
            return;
        }

        if (progressCompleted < 0.0d)
        {
            progressCompleted = 0.0d;
        }
        else if (progressCompleted > 100.0d)
        {
            progressCompleted = 100.0d;
        }

        // Reported progress should be between 0 and 1; if it's not 100%, we perform the conversion
        if (progressCompleted < 100.0d)
        {
            // The division goes through decimal so that, for example, 75 / 100 gives exactly 0.75
            // before converting back to double.
            progressCompleted = (double)( (decimal)progressCompleted / 100 );
        }

        Social.ReportProgress(remappedID, progressCompleted, (bool result) =>
            {
                if (result)
                {
                    // Re-caching achievements is particularly important on Android - if we don't do this, we can report
                    // an achievement multiple times
                    LoadAchievements();
                    
                    Debug.Log("[ZALVATIAUnitySocialHelper] Successfully reported achievement (" + achievementID + ") progress");
                }
                else
                {
                    Debug.Log("[ZALVATIAUnitySocialHelper] Failed to report achievement (" + achievementID + ") progress");
                }
            });
    }

    // Increments an existing achievement that uses the Increment functionality rather than reporting a direct progress level. The expectedMaxSteps is generally used by Apple's API,
    // but not Google Play Game Services.
    public void IncrementAchievement( string achievementID, int steps, int expectedMaxSteps )
    {
        if (!usesAchievements)
        {
            return;
        }

        if (!IsUserAuthenticated())
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Can't increment achievement - user not authenticated");
            return;
        }

        string remappedID = GetInternalAchievementID(achievementID);
        if (IsAchievementComplete(remappedID))
        {
            return;
        }

        // Google Play uses a step-based achievement system, so we let it fill it up itself and cache the result
        #pragma warning disable 612, 618

        GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(remappedID, steps, (bool result) => 
            {
                if (result)
                {
                    // Re-caching achievements is particularly important on Android - if we don't do this, we can report
                    // an achievement multiple times
                    LoadAchievements();
                    
                    Debug.Log("[ZALVATIAUnitySocialHelper] Successfully reported achievement (" + achievementID + ") incremented by " + steps);
                }
                else
                {
                    Debug.Log("[ZALVATIAUnitySocialHelper] Failed to report achievement (" + achievementID + ") progress");
                }
            });
    }

    // Determines whether the specific achievement has been unlocked already by this user.
    private bool IsAchievementComplete( string achievementID )
    {
        if (achievements != null)
        {
            foreach (IAchievement achievement in achievements)
            {
                // Uses completed rather than percentCompleted, which this code treats as reliable
                // only for incremental achievements.
                if (achievement.id == achievementID && achievement.completed )
                {   // completed is better to use - percentCompleted is only populated for the gradual achievement types, which we don't use
                    return true;    // hidden achievements (e.g. secret characters) don't support progressive achievement unlocking, so don't just look at the Percent Completed
                }
            }
        }

        return false;
    }

    private IAchievement GetAchievement( string achievementID )
    {
        if (achievements != null)
        {
            foreach (IAchievement achievement in achievements)
            {
                if (achievement.id == achievementID)
                {
                    return achievement;
                }
            }
        }

        return null;
    }

    // Retrieves the Internal Achievement ID (for accessing a platform-specific Achievement) for a Friendly-Name version
    string GetInternalAchievementID( string friendlyID )
    {
        if (achievementIDRemap.Count == 0)
        {
            BuildAchievementIDRemapTable();
        }

        string id = string.Empty;
        if (achievementIDRemap.TryGetValue(friendlyID, out id))
        {
            return id;
        }
        return friendlyID;
    }

    // Builds the lookup table that relates the Friendly IDs (don't change between platforms) to the Internal IDs (platform-dependent)
    void BuildAchievementIDRemapTable()
    {
        achievementIDRemap.Clear();

        string[] achievementsOnCurrentPlatform = googleAchievements;

        if (achievementsOnCurrentPlatform == null || achievementsOnCurrentPlatform.Length == 0)
        {
            return;
        }

        foreach (string kvPair in achievementsOnCurrentPlatform)
        {
            // Split on the equals sign; first string is friendly ID, second is internal ID
            string[] splitKV = kvPair.Split(new char[]{ '=' });
            if (splitKV != null && splitKV.Length >= 2)
            {
                achievementIDRemap.Add(splitKV[0], splitKV[1]);
            }
        }
    }

    public void SetAchievementRemaps( string[] currentPlatformRemaps )
    {
        googleAchievements = currentPlatformRemaps;

        // rebuild our internal remap table
        BuildAchievementIDRemapTable();
    }

    public void SetAchievementRemaps( string[] gameCenter, string[] google, string[] amazon )
    {
        gameCenterAchievements = gameCenter;
        googleAchievements = google;
        amazonAchievements = amazon;

        // rebuild our internal remap table
        BuildAchievementIDRemapTable();
    }

    void LoadAchievements()
    {
        LoadAchievements(ProcessLoadedAchievements);
    }

    void LoadAchievements( Action<UnityEngine.SocialPlatforms.IAchievement[]> del )
    {
        Social.LoadAchievements(del);
    }

    /// <summary>
    /// An empty result clears the cache, so every later completion check returns false until the
    /// next load.
    /// </summary>
    void ProcessLoadedAchievements( UnityEngine.SocialPlatforms.IAchievement[] achievements )
    {
        if (this.achievements != null)
        {
            this.achievements = null;
        }

        // A null array would throw here.
        if (achievements.Length == 0)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Error: no achievements found");
        }
        else
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Got " + achievements.Length + " achievements");
            this.achievements = achievements;
        }
    }

    /// <summary>
    /// Past the feature check, this does nothing.
    /// </summary>
    public void ResetAchievements()
    {
        if (!usesAchievements)
        {
            Debug.Log("[ZALVATIAUnitySocialHelper] Achievement feature not enabled for this platform");
            return;
        }
    }
    #endregion

    void ParsePlatformFeatures()
    {
        #region GPGS (GooglePlay)
        // A zero mask turns off both features, and every leaderboard and achievement call becomes
        // a no-op.
        usesLeaderboards = !((googlePlayFeatures & GooglePlayFeatures.Leaderboards) == 0);
        usesAchievements = !((googlePlayFeatures & GooglePlayFeatures.Achievements) == 0);
        usesWhispersync = false; // Whispersync is GameCircle only
        #endregion

        // At this point, we've got all the config we're ever going to get from the editor; singleton is ready to query for login state changes now
        // However, in Update(), we won't notify anyone of a change from not-logged-in to logged-in because they may not have had their Awake()
        // called to wire into the system (or, if they did wire in, they'll get duplicate logged in messages.
    }

    void InitialisePlatform()
    {
        // Start up the Google Play Game Services stuff
        PlayGamesPlatform.Activate();

        singletonReady = true;
    }

    public void OpenGameCenterApp()
    {
    }
}
