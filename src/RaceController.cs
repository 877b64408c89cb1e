/*
 * Runs a two-car drag race as a state machine of four modes registered on a LogicControllerBase.
 * Start sets up the player and opponent cars, with the opponent shifting automatically, and then
 * enters Intro. Intro waits for the intro cutscene's timeline to finish. Racing updates both cars
 * each frame until one covers the race distance, and Won or Lost then reports the result to the
 * level. Each mode reaches its controller through the RaceController singleton.
 */
using UnityEngine;

public class RaceController : MonoSingleton<RaceController> 
{	
	public		GameObject	introCutscene;
	public		GameObject	playerCarTimeline;
	public		GameObject	opponentCarTimeline;
	public		GameObject	successCutscene;
	public		GameObject	failureCutscene;

	public enum RaceMode
	{
		Intro,
		Racing,
		Won,
		Lost
	}

	
	protected	RaceCar	playerCar;
	protected	RaceCar	opponentCar;
	
	protected	bool	raceOver;

	public		float	cameraDistance		= 10.0f;
	public		float	cameraHeight		= 2.0f;
	public		float	cameraTweenSpeed	= 1.0f;
	
	public 		RaceMode raceMode = RaceMode.Intro;

    /// <summary>
    /// Mode ids are the RaceMode values cast to int.
    /// </summary>
    private LogicControllerBase logicController = new LogicControllerBase();

    private void RegisterLogicModes()
    {
        logicController.RegisterLogicMode((int)RaceMode.Intro, new RaceModeIntro());
        logicController.RegisterLogicMode((int)RaceMode.Racing, new RaceModeRacing());
        logicController.RegisterLogicMode((int)RaceMode.Won, new RaceModeWon());
        logicController.RegisterLogicMode((int)RaceMode.Lost, new RaceModeLost());
    }

    public class RaceModeIntro : LogicMode
    {
        public override void Begin(int prevMode)
        {
            if (MonoSingleton<RaceController>.Instance.introCutscene)
            {
                MonoSingleton<RaceController>.Instance.introCutscene.SetActive(true);
            }
            else
            {
                // Without an intro cutscene, the race goes straight to Racing.
                MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Racing);
            }
        }

        public override void Update()
        {
            // Switches to Racing once the first TimelineController under the cutscene reaches its
            // end time, and stays in Intro while none is found.
            ZALVATIA.TimelineController tc = (MonoSingleton<RaceController>.Instance.introCutscene.GetComponentInChildren<ZALVATIA.TimelineController>());

            if (tc != null && tc.Time >= tc.endTime)
            {
                MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Racing);
            }
        }
    }

    public class RaceModeRacing : LogicMode
    {
        public override void Begin(int prevMode)
        {
            // StartCar resets each car, activates its object and starts its rev sound.
            MonoSingleton<RaceController>.Instance.playerCar.StartCar();
            MonoSingleton<RaceController>.Instance.opponentCar.StartCar();

            if (MonoSingleton<RaceController>.Instance.introCutscene != null)
            {
                MonoSingleton<RaceController>.Instance.introCutscene.SetActive(false);
            }
        }

        public override void Update()
       {
            MonoSingleton<RaceController>.Instance.playerCar.UpdateCar();
            MonoSingleton<RaceController>.Instance.opponentCar.UpdateCar();

            // The player is checked first, so if both cars finish in the same frame the player
            // wins.
            if (MonoSingleton<RaceController>.Instance.playerCar.HasCompleted())
            {
                MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Won);
            }
            else if (MonoSingleton<RaceController>.Instance.opponentCar.HasCompleted())
            {
                MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Lost);
            }
        }

        public override void End(int nextMode)
        {
        }

    }

    public class RaceModeWon : LogicMode
    {
        public override void Begin(int prevMode)
        {
            // A win reports completion of the action element on the controller's object.
            ActionElement.OnElementComplete(MonoSingleton<RaceController>.Instance.gameObject);
        }
    }

    public class RaceModeLost : LogicMode
    {
        public override void Begin(int prevMode)
        {
            // A loss ends the level with the time-out mission failure reason.
            LevelController.EndLevel(LevelController.LevelExitReason.missionFail_timeOut);
        }
    }

    void Start()
	{
	    if (playerCarTimeline != null)
	    {
	        // Each car is the RaceCar on its timeline object, which stays hidden until StartCar
	        // activates it.
	        playerCar = playerCarTimeline.GetComponent<RaceCar>();
	        playerCarTimeline.SetActive(false);
	    }

	    if (playerCar == null)
	    {
	        playerCar = new RaceCar();
	    }

	    playerCar.InitCar(this);
	    playerCar.revSound = "Vehicles/Car_Engine1";
	    playerCar.gearChangeSound = "Vehicles/Car_GearChange1";
	    playerCar.startPoint = new Vector3(10, 0, 0);
	    
        if (opponentCarTimeline != null)
        {
            opponentCar = opponentCarTimeline.GetComponent<RaceCar>();
            opponentCarTimeline.SetActive(false);
        }

        if (opponentCar == null)
        {
            opponentCar = new RaceCar();
        }

        opponentCar.InitCar(this);
        // The opponent shifts itself just above 6200 revs, inside the default 6000–6300 window, so
        // its shifts usually grade Good, above the 6150 midpoint.
        opponentCar.autoChangeUp = 6200;
	    opponentCar.revSound = "Vehicles/Car_Engine2";
	    opponentCar.gearChangeSound = "Vehicles/Car_GearChange2";
	    opponentCar.distance = -10;
	    raceOver			= false;
	    
		// Modes must be registered before the first SetLogicMode so that Intro exists.
		RegisterLogicModes();
	    logicController.SetLogicMode((int)RaceMode.Intro);
	}
	
	public void Update()
	{
		logicController.UpdateController();
	}

	/// <summary>
	/// Restores both cars to their starting race values without changing the current mode.
	/// </summary>
	public void Reset()
	{
	    playerCar.ResetCar();
	    opponentCar.ResetCar();
	}
	
	/// <summary>
	/// Places the main camera cameraDistance beyond the player car on the side away from the
	/// opponent, raised by cameraHeight, and turns it back along that line toward the opponent.
	/// </summary>
	public void SetCamera()
	{
	    if (playerCarTimeline != null && opponentCarTimeline != null)
	    {
	        Vector3     dir = playerCarTimeline.transform.position -  opponentCarTimeline.transform.position;
	        dir.Normalize();
	        
	        Vector3     campos = playerCarTimeline.transform.position + (dir * cameraDistance);
	        campos.y += cameraHeight;
	        
	        Camera.main.transform.position = campos;
	        
	        Quaternion  camrot  = new Quaternion();
	        camrot.SetLookRotation(-dir, Vector3.up);
	        Camera.main.transform.rotation = camrot;
	
	    }
	}
	
	public void OnDestroy()
	{

	}

}
