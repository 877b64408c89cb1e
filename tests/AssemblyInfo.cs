using System;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in's player loop is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSettings
{
	// No test may reach the server address written in the game's code: until a test starts the server
	// stand-in (which points the game at itself), the game is pointed at a closed port of this machine.
	[ModuleInitializer]
	internal static void PointTheGameAtThisMachine()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
	}
}
