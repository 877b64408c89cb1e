using System.Collections;
using UnityEngine;
using Xunit;

// The game's behaviours run through the engine stand-in's player loop as the engine runs them.
public class PlayerLoopTests
{
	public PlayerLoopTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void SpinYTurnsAtItsRateOnceStarted()
	{
		SpinY spin = new GameObject("Spinner").AddComponent<SpinY>();
		spin.spinRate = 90;
		for (int i = 0; i < 4; i++) {
			PlayerLoop.RunFrame(0.25f);
		}
		Assert.Equal(90f, spin.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void InactiveObjectsDoNotUpdateAndCopiesKeepSerializedFields()
	{
		SpinY spin = new GameObject("Spinner").AddComponent<SpinY>();
		spin.spinRate = 40;
		SpinY copy = Object.Instantiate(spin);
		copy.gameObject.SetActive(false);
		PlayerLoop.RunFrame(1f);
		Assert.Equal(40, copy.spinRate);
		Assert.Equal(0f, copy.transform.localEulerAngles.y, 3);
		Assert.Equal(40f, spin.transform.localEulerAngles.y, 3);
		copy.gameObject.SetActive(true);
		PlayerLoop.RunFrame(1f);
		Assert.Equal(40f, copy.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void DestroyTakesEffectAtTheEndOfTheFrame()
	{
		GameObject go = new GameObject("Doomed");
		go.AddComponent<SpinY>();
		Object.Destroy(go);
		Assert.True(go != null);
		PlayerLoop.RunFrame(0.1f);
		Assert.True(go == null);
	}

	class Waiter : MonoBehaviour
	{
		public int steps;

		public IEnumerator Run()
		{
			steps++;
			yield return null;
			steps++;
			yield return new WaitForSeconds(1f);
			steps++;
			yield return Nested();
			steps++;
		}

		IEnumerator Nested()
		{
			yield return null;
			steps += 10;
		}
	}

	[Fact]
	public void CoroutinesResumeOnTheFrameTheirYieldAsksFor()
	{
		Waiter w = new GameObject("Waiter").AddComponent<Waiter>();
		w.StartCoroutine(w.Run());
		Assert.Equal(1, w.steps);
		PlayerLoop.RunFrame(0.5f);
		Assert.Equal(2, w.steps);
		PlayerLoop.RunFrame(0.5f);
		Assert.Equal(2, w.steps);
		PlayerLoop.RunFrame(0.5f);
		Assert.Equal(3, w.steps);
		PlayerLoop.RunFrame(0.5f);
		Assert.Equal(14, w.steps);
	}
}
