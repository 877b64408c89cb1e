/*
 * Runs a player-versus-player session. OpenPVPSession creates a fresh PVPSessionContext, and
 * NewPVPEnemy fills it by asking ProfileManager for an enemy, then building that enemy's island
 * cards and decks from the profile peek. While enabled, Update sends a heartbeat request at the
 * interval set in MetaConstsManager, with at most one request outstanding. A separate attack timer
 * reports the seconds left of the configured attack time. Callback-based server calls are wrapped
 * in coroutines that poll a done flag each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Per-enemy data for the open session; Clear drops it before a new enemy is loaded.
/// </summary>
public class PVPSessionContext
{
    public IslandCards      islandCards;
    public MetaProfilePeek  profilePeek;
    public MissionDecks     missionDecks;

    public EnemyCard PullEnemyCard(string deck)
    {
        return missionDecks.PullEnemyCard(deck);
    }

    public void Clear()
    {
        this.islandCards    = null;
        this.profilePeek    = null;
        this.missionDecks   = null;
    }
}

public class PVPManager : ResourceControllerAuto<PVPManager>
{
    public string   debugPVPAdminID         = string.Empty;
    public bool     alreadyHaveEnemy;
    /// <summary>
    /// Set only when the server reports a graceful failure while finding an enemy; ClearErrors
    /// resets it.
    /// </summary>
    bool            failedToFindEnemy;

    PVPSessionContext pvpSessionContext;

    //Heartbeat
    bool heartbeatTimesValid = false;
    bool heartbeatUpdate = false;    
    DateTime heartbeatTimePrevious;
    
    bool heartbeatRequestInFlight   = false;

    DateTime pvpAttackTimeStart;
        
    #region session related

    /// <summary>
    /// The callback is invoked at once with false, before any server work.
    /// </summary>
    public void OpenPVPSession(System.Action<bool>del)
    {
        MonoSingletonAuto<MissionManager>.Instance.ClearMissionInstance();

        this.alreadyHaveEnemy = false;

        pvpSessionContext = new PVPSessionContext();
        
        del(false);
    }

    public void ClosePVPSession()
    {
        pvpSessionContext = null;
    }
    
    public void ClearErrors()
    {
        this.failedToFindEnemy = false;
    }

    public bool FailedToFindEnemy()
    {
        return this.failedToFindEnemy;
    }


    #endregion

    #region public api
    //////////////////////////////////////////////////////////////////////////
    //  Managers public api
    //////////////////////////////////////////////////////////////////////////
    public PVPSessionContext PVPSessionContext()
    {
        return this.pvpSessionContext;
    }

    public bool PVPSessionOpen()
    {
        return (this.PVPSessionContext() != null);
    }

    public void NewPVPEnemy(System.Action<bool>del)
    {
        StartCoroutine(NewPVPEnemy_Async(del));
    }

    IEnumerator NewPVPEnemy_Async(System.Action<bool>del)
    {
        PVPSessionContext ctx = this.PVPSessionContext();

        // Without an open session the callback receives false and nothing is built.
        if (!this.PVPSessionOpen())
        {
            del(false);
            yield break;
        }

        ctx.Clear();

        bool done = false;
        bool error = false;

        // When an enemy is already loaded, the flag is consumed and the server request is skipped,
        // so the next call fetches again.
        if(this.alreadyHaveEnemy)
        {
            this.alreadyHaveEnemy = false;
        }
        else
        {

            this.failedToFindEnemy = false;

            MonoSingletonAuto<ProfileManager>.Instance.RequestPvPFindEnemy( (bool err) => {

                done = true;
                error = err;

                // A graceful failure counts as an error and also sets failedToFindEnemy, so
                // callers can tell it apart from other errors.
                if(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail ) //if anything other than an error we should have enemy cards to attack with
                {
                    this.failedToFindEnemy = true;
                    error = true;
                }

            });

            // Polls once per frame until the request callback sets done.
            while(!done)
            {
                yield return null;
            }

            if(error)
            {
                del(true);

                yield break;
            }
        }

        ctx.islandCards = new IslandCards(MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek, 0, true );

        ctx.profilePeek = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek;

        ctx.missionDecks = new MissionDecks();

        // Enemy decks are built from the building cards of the island just loaded.
        MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(ctx.missionDecks, ctx.islandCards.Cards("building") );

        del(false);
    }


    #endregion

    #region HeartBeat


    void Update()
    {
        UpdatePVPHeartbeat();
    }
    
    public void EnablePVPHeartbeat(bool state)
    {
        this.heartbeatUpdate = state;
    }

    void UpdatePVPHeartbeat()
    {
        if(this.heartbeatUpdate)
        {
            var pvpHeartbeatTime = MetaConstsManager.metaConsts.pvpHeartbeatTime;

            if(!this.heartbeatTimesValid) 
            {
                // Backdating the previous time by one interval makes the first heartbeat fire on
                // the first enabled frame. The flag is never cleared, so re-enabling counts from
                // the last send.
                this.heartbeatTimePrevious  = DateTime.Now.Subtract( new System.TimeSpan( 0, 0, pvpHeartbeatTime ));
                this.heartbeatTimesValid    = true;
            }

            TimeSpan pvpHeartbeadElapsed    = DateTime.Now.Subtract(this.heartbeatTimePrevious);

            if( pvpHeartbeadElapsed.TotalSeconds >= pvpHeartbeatTime)
            {
                // Only one heartbeat is in flight at a time. If the interval passes while one is
                // pending, the next is sent on the first frame after it completes.
                if(!this.heartbeatRequestInFlight)
                {
                    // The interval is measured from when a request is sent, not from when it
                    // finishes.
                    this.heartbeatTimePrevious      = DateTime.Now;
                    this.heartbeatRequestInFlight   = true;
                    
                    StartCoroutine( PVPHeartbeat_Async( (bool err) =>
                    {
                        this.heartbeatRequestInFlight = false;

                        if(err)
                        {
                            ServerErrorHandler.ProcessServerError();
                        }
                    }));
                }
            }
        }
    }
    
    IEnumerator PVPHeartbeat_Async(System.Action<bool> del)
    {
        bool done   = false;
        bool error  = false;
        
        MonoSingletonAuto<ProfileManager>.Instance.RequestPvPHeartBeat((bool err)=>{ error = err; done = true; } );

        while(!done)
        {
            yield return null;
        }

        del(error);
    }


    #endregion

    #region attack timer

    public void StartPVPAttackTimer(int offsetSeconds)
    {
        // A positive offset moves the start into the future, so the remaining time exceeds
        // pvpAttackTime until then.
        this.pvpAttackTimeStart = DateTime.Now + System.TimeSpan.FromSeconds(offsetSeconds);
    }

    public float GetPVPRemainingAttackTime()
    {
        // Holds the seconds elapsed since the start. With pvpAttackTime 90 and a start offset by
        // 5, 20 seconds later this is 15 and 75 is returned; the result never goes below 0.
        float PVPRemainingAttackTime = (float)System.DateTime.Now.Subtract(this.pvpAttackTimeStart).TotalSeconds;

        return UnityEngine.Mathf.Max(0, MetaConstsManager.metaConsts.pvpAttackTime - PVPRemainingAttackTime);
    }
    
    #endregion
}
