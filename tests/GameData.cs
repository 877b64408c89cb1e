using System;
using System.Collections.Generic;
using System.Reflection;

// Hands a data file the game asked the server for (ServerDataManager.RequestDataFile) to the
// requester's own callback, as the server's answer would.
static class GameData
{
	public static void Feed(string fileName, string json)
	{
		FieldInfo field = typeof(ServerDataManager).GetField("dataFileQueue", BindingFlags.Instance | BindingFlags.NonPublic);
		List<ServerDataManager.ServerDataFile> queue = (List<ServerDataManager.ServerDataFile>)field.GetValue(ServerDataManager.Instance);
		ServerDataManager.ServerDataFile file = queue.Find(x => x.fileName == fileName);
		if (file == null)
		{
			throw new InvalidOperationException("not requested: " + fileName);
		}
		queue.Remove(file);
		file.del(json);
	}
}
