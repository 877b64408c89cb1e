/*
 * Holds scene references assigned in the Inspector and hands them out through accessor methods:
 * five camera objects, a transition object, player spawner objects and five blocking shaders.
 * Awake looks up the Camera component of each camera object and the PlayerBaseSpawn component of
 * each spawner once. The Camera and spawner accessors therefore return null until Awake has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelComponents : MonoSingleton<LevelComponents>
{
	public GameObject cameraViewScene;
	public GameObject cameraViewSquad;
	public GameObject cameraViewMain;
	public GameObject cameraViewGame;
	public GameObject cameraViewTransition;
	public GameObject transitionObj;
	public GameObject[] playerSpawners;
	public Shader blockingShaderDefault;
	public Shader blockingShaderBuilding;
	public Shader blockingShaderGuns;
	public Shader blockingShaderSpecular;
	public Shader blockingShaderSpecularSway;
	
	private Camera mainCameraComponent;
	private Camera gameCameraComponent;
	private Camera sceneCameraComponent;
	private Camera squadCameraComponent;
	private Camera transitionCameraComponent;
	private List<PlayerBaseSpawn> playerSpawnerComponents;

	/// <summary>
	/// Every camera object field must be assigned before this runs, because an unassigned one makes
	/// its GetComponent call throw and aborts the rest of the caching.
	/// </summary>
	private void Awake()
	{
		mainCameraComponent = cameraViewMain.GetComponent<Camera>();
		gameCameraComponent = cameraViewGame.GetComponent<Camera>();
		sceneCameraComponent = cameraViewScene.GetComponent<Camera>();
		squadCameraComponent = cameraViewSquad.GetComponent<Camera>();
		transitionCameraComponent = cameraViewTransition.GetComponent<Camera>();

		playerSpawnerComponents = new List<PlayerBaseSpawn>();
		// The list keeps the order of playerSpawners, and an object without a PlayerBaseSpawn adds
		// a null entry rather than being skipped.
		foreach (GameObject playerSpawner in playerSpawners)
		{
			playerSpawnerComponents.Add(playerSpawner.GetComponent<PlayerBaseSpawn>());
		}
	}

	public Camera MainCamera() { return mainCameraComponent; }
	public Camera GameCamera() { return gameCameraComponent; }
	public Camera SceneCamera() { return sceneCameraComponent;  }
	public Camera SquadCamera() { return squadCameraComponent; }
	public GameObject TransitionCameraObject() { return cameraViewTransition; }
	public Camera TransitionCamera() { return transitionCameraComponent; }
	public GameObject TransitionObject() { return transitionObj; }
	/// <summary>
	/// Returns the cached list itself, so changes made through the IList are seen by later callers.
	/// </summary>
	public IList<PlayerBaseSpawn> PlayerSpawners() { return playerSpawnerComponents; }
	public Shader BlockingShaderDefault() { return blockingShaderDefault; }
	public Shader BlockingShaderBuilding() { return blockingShaderBuilding; }
	public Shader BlockingShaderGuns() { return blockingShaderGuns; }
	public Shader BlockingShaderSpecular() { return blockingShaderSpecular; }
	public Shader BlockingShaderSpecularSway() { return blockingShaderSpecularSway; }
}
