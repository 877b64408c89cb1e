using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// A fresh device data folder (Application.persistentDataPath) for one test, removed afterwards.
sealed class DeviceFolder : IDisposable
{
	public readonly string Root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public DeviceFolder()
	{
		Directory.CreateDirectory(Root);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Root);
	}

	public string File(string relativePath)
	{
		return Path.Combine(Root, relativePath);
	}

	public void Write(string relativePath, byte[] data)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(File(relativePath)));
		System.IO.File.WriteAllBytes(File(relativePath), data);
	}

	public void Dispose()
	{
		Directory.Delete(Root, true);
	}

	// Runs frames until done holds; downloads (WWW) finish on background threads in real time.
	public static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames && !done(); i++) {
			PlayerLoop.RunFrame(1f / 30f);
			Thread.Sleep(1);
		}
		Assert.True(done(), "still waiting after " + maxFrames + " frames");
	}

	public static void RunFrames(int frames)
	{
		for (int i = 0; i < frames; i++) {
			PlayerLoop.RunFrame(1f / 30f);
		}
	}
}
