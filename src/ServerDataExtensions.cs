/*
 * Requests a data file and wraps its text as the value of a "data" key, so [1,2] reaches the
 * callback as {"data":[1,2]} with line breaks.
 */
using UnityEngine;

public static class ServerDataExtensions
{
	public static void RequestDataFile2(this ServerDataManager mgr, string file, ServerDataManager.ServerResponseDataFile del)
	{
		mgr.RequestDataFile(file, (string json) =>
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("{\n\t\"data\":\n");
			sb.Append(json);
			sb.Append("\n}");
			json = sb.ToString();
			del(json);
		});

	}
}
