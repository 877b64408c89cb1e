/*
 * Each test builds a camera and a TouchCameraControl in a reset world, runs frames with chosen
 * time steps, drives touches through Input and reads the control's logic mode and the camera's
 * position.
 */
using UnityEngine;
using Xunit;

// The map camera's touch control: EasyTouch turns the screen's touches into the gestures that
// TouchCameraControl reads. Left alone, the camera starts an idle orbit; a touch, once lifted,
// brings it back to where the player left it.
public class CameraTouchTests
{
	public CameraTouchTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void ATouchEndsTheIdleOrbit()
	{
		Camera camera = new GameObject("Map Camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(0f, 100f, -100f);
		camera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
		TouchCameraControl control = new GameObject("TouchCameraControl").AddComponent<TouchCameraControl>();
		control.Camera3D = camera;
		PlayerLoop.RunFrame(0.02f);
		Vector3 left = camera.transform.position;

		// A single 21-second frame leaves the camera untouched long enough to enter Idle; the 60
		// frames of 0.05 s that follow move it along the orbit.
		PlayerLoop.RunFrame(21f);
		Assert.Equal(TouchCameraControl.InputMode.Idle, control.GetLogicMode());
		for (int i = 0; i < 60; i++)
		{
			PlayerLoop.RunFrame(0.05f);
		}
		Assert.Equal(TouchCameraControl.InputMode.Idle, control.GetLogicMode());
		Assert.NotEqual(left, camera.transform.position);

		// The touch is lifted one frame after it began, and the 30 frames of 0.05 s after that
		// bring the camera back to the position saved in left and the mode to Inactive.
		Input.BeginTouch(0, new Vector2(640, 360));
		PlayerLoop.RunFrame(0.05f);
		Input.EndTouch(0);
		for (int i = 0; i < 30; i++)
		{
			PlayerLoop.RunFrame(0.05f);
		}
		Assert.Equal(TouchCameraControl.InputMode.Inactive, control.GetLogicMode());
		Assert.Equal(left, camera.transform.position);
	}

	[Fact]
	public void APressOnNoControlGoesToTheMapCameraThroughTheUI()
	{
		// UIManager exists here so the press reaches the camera through the UI.
		MonoSingletonAuto<UIManager>.Create();
		Camera camera = new GameObject("Map Camera").AddComponent<Camera>();
		TouchCameraControl control = new GameObject("TouchCameraControl").AddComponent<TouchCameraControl>();
		control.Camera3D = camera;
		PlayerLoop.RunFrame(0.02f);

		Input.BeginTouch(0, new Vector2(640, 360));
		PlayerLoop.RunFrame(0.02f);
		PlayerLoop.RunFrame(0.02f);
		// Two frames after the press the control is working out the gesture; a 100-pixel drag then
		// takes it out of DetectIntent.
		Assert.Equal(TouchCameraControl.InputMode.DetectIntent, control.GetLogicMode());
		Input.MoveTouch(0, new Vector2(740, 360));
		PlayerLoop.RunFrame(0.02f);
		PlayerLoop.RunFrame(0.02f);
		Assert.NotEqual(TouchCameraControl.InputMode.DetectIntent, control.GetLogicMode());
	}
}
