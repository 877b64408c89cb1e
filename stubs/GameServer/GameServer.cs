// Stand-in for the game's server (an outside service that can't be had here): a small HTTP server on
// 127.0.0.1 that speaks the protocol of ServerDataManager. A request is "<type>/?Q=..&H=.." or a POST
// whose part "HB" holds the hash and the message; the reply is the encrypted, packed list of reply
// lines followed by its hash. The protocol's keys and encodings are the game's own: a
// ServerDataManager made in this process derives them and its methods encrypt, hash and pack, so
// no key material is written here. "TC/?P=" answers the connectivity test. The server keeps the
// players' profiles (in memory and in server.json under the save folder), answers every message the
// game sends (ServerMessages) and serves the data files of src/ServerData with their hashes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using LocalGameServer;

public static class GameServer
{
	// What the connectivity test expects to read back.
	const string ConnectivityReply = "AJ:31.8.13";
	const int HashLength = 16;

	static readonly object gate = new object();
	static HttpListener listener;
	static Protocol protocol;
	static ServerMessages messages;

	// The base URL while running ("http://127.0.0.1:<port>/"), else null.
	public static string Url { get; private set; }

	/// <summary>
	/// Starts the server on 127.0.0.1 (port 0 takes a free one) and returns its base URL, which it
	/// also puts in this process's GAME_SERVER_URL, the setting the game's ServerDataManager reads.
	/// Profiles are kept in saveFolder: the argument, else the folder named by GAME_SERVER_SAVE,
	/// else GameServer under the persistent data path. The data files come from the folder named by
	/// GAME_SERVER_DATA, else the ServerData folder beside this assembly.
	/// </summary>
	public static string Start(int port = 0, string saveFolder = null)
	{
		Stop();
		lock (gate) {
			if (port == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			saveFolder = saveFolder ?? Environment.GetEnvironmentVariable("GAME_SERVER_SAVE")
				?? Path.Combine(UnityEngine.Application.persistentDataPath, "GameServer");
			protocol = new Protocol();
			ServerDataFiles files = ServerDataFiles.Load(DataFolder(), protocol);
			messages = new ServerMessages(files, new ServerWorld(saveFolder));
			Url = "http://127.0.0.1:" + port + "/";
			listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			HttpListener serving = listener;
			Task.Run(() => Serve(serving));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Url);
			System.Console.WriteLine("[GameServer] listening on " + Url + " (profiles in " + saveFolder + ")");
			return Url;
		}
	}

	public static void Stop()
	{
		lock (gate) {
			if (listener != null) {
				listener.Close();
				listener = null;
				System.Console.WriteLine("[GameServer] stopped");
			}
			Url = null;
		}
	}

	static string DataFolder()
	{
		string folder = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
		if (!string.IsNullOrEmpty(folder)) {
			return folder;
		}
		return Path.Combine(AppContext.BaseDirectory, "ServerData");
	}

	static async Task Serve(HttpListener serving)
	{
		while (serving.IsListening) {
			HttpListenerContext context;
			try {
				context = await serving.GetContextAsync();
			} catch (Exception) {
				return;
			}
			_ = Task.Run(() => Answer(context));
		}
	}

	static void Answer(HttpListenerContext context)
	{
		int status = 200;
		byte[] body;
		try {
			string type = context.Request.Url.AbsolutePath.Trim('/');
			if (type == "TC") {
				body = Encoding.ASCII.GetBytes(ConnectivityReply);
			} else {
				byte[] hash, message;
				ReadRequest(context.Request, out hash, out message);
				string request = protocol.Open(message, hash);
				string reply;
				lock (gate) {
					reply = messages.Handle(type, request);
				}
				body = protocol.Seal(reply);
			}
		} catch (Exception e) {
			// Not a message of the protocol (bad hash, bad encoding): the client sees an HTTP error.
			System.Console.WriteLine("[GameServer] bad request " + context.Request.Url.AbsolutePath + ": " + e.Message);
			status = 400;
			body = new byte[0];
		}
		try {
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/octet-stream";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		} catch (Exception) {
			// The client went away.
		}
	}

	// The hash and the message of a request: Q and H of the query, or the part "HB" of a POST.
	static void ReadRequest(HttpListenerRequest request, out byte[] hash, out byte[] message)
	{
		if (request.HttpMethod == "POST") {
			byte[] part = FormPart(request, "HB");
			hash = new byte[HashLength];
			message = new byte[part.Length - HashLength];
			Array.Copy(part, 0, hash, 0, HashLength);
			Array.Copy(part, HashLength, message, 0, message.Length);
			return;
		}
		Dictionary<string, string> query = new Dictionary<string, string>();
		foreach (string pair in request.Url.Query.TrimStart('?').Split('&')) {
			int equals = pair.IndexOf('=');
			if (equals > 0) {
				query[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
			}
		}
		message = FromBase64Url(query["Q"]);
		hash = FromBase64Url(query["H"]);
	}

	static byte[] FromBase64Url(string text)
	{
		return Convert.FromBase64String(text.Replace('-', '+').Replace('_', '/'));
	}

	// The body of one part of a multipart/form-data request.
	static byte[] FormPart(HttpListenerRequest request, string name)
	{
		string contentType = request.ContentType ?? string.Empty;
		int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		string boundary = "--" + contentType.Substring(at + "boundary=".Length).Trim('"');
		MemoryStream all = new MemoryStream();
		request.InputStream.CopyTo(all);
		byte[] data = all.ToArray();
		byte[] marker = Encoding.ASCII.GetBytes(boundary);
		byte[] blank = Encoding.ASCII.GetBytes("\r\n\r\n");
		int start = IndexOf(data, marker, 0);
		while (start >= 0) {
			int headersEnd = IndexOf(data, blank, start);
			int next = IndexOf(data, marker, start + marker.Length);
			if (headersEnd < 0 || next < 0) {
				break;
			}
			string headers = Encoding.ASCII.GetString(data, start, headersEnd - start);
			if (headers.Contains("name=" + name + ";") || headers.Contains("name=\"" + name + "\"")) {
				int from = headersEnd + blank.Length;
				byte[] part = new byte[next - 2 - from];
				Array.Copy(data, from, part, 0, part.Length);
				return part;
			}
			start = next;
		}
		throw new InvalidDataException("no part " + name);
	}

	static int IndexOf(byte[] data, byte[] pattern, int from)
	{
		for (int i = from; i <= data.Length - pattern.Length; i++) {
			int j = 0;
			while (j < pattern.Length && data[i + j] == pattern[j]) {
				j++;
			}
			if (j == pattern.Length) {
				return i;
			}
		}
		return -1;
	}
}

namespace LocalGameServer
{
	/// <summary>
	/// The protocol's encryption, hash and packing, done by the game's own ServerDataManager: an
	/// instance made here (outside any scene) derives the keys, and its methods use them. The keys
	/// stay in memory.
	/// </summary>
	sealed class Protocol
	{
		readonly ServerDataManager game = new ServerDataManager();
		readonly byte[] messageKey;
		readonly byte[] messageIV;

		public Protocol()
		{
			game.CreateD0();
			game.CreateD1D2();
			game.CreateD3D4();
			messageKey = Field("d3");
			messageIV = Field("d4");
		}

		byte[] Field(string name)
		{
			return (byte[])typeof(ServerDataManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
		}

		/// <summary>
		/// The request's JSON text, once its hash is checked.
		/// </summary>
		public string Open(byte[] message, byte[] hash)
		{
			if (!game.TestD0(message, hash)) {
				throw new InvalidDataException("bad hash");
			}
			return Encoding.UTF8.GetString(ServerDataManager.DecryptAes(message, messageKey, messageIV));
		}

		/// <summary>
		/// The reply as the client reads it: packed, encrypted, then its hash.
		/// </summary>
		public byte[] Seal(string reply)
		{
			byte[] message = ServerDataManager.EncryptAes(ServerDataManager.Compress(reply), messageKey, messageIV);
			byte[] hash = game.CalculateD0(message);
			byte[] sealedReply = new byte[message.Length + hash.Length];
			Array.Copy(message, sealedReply, message.Length);
			Array.Copy(hash, 0, sealedReply, message.Length, hash.Length);
			return sealedReply;
		}

		/// <summary>
		/// A data file as DataFileRequest sends it: packed, then in Base85.
		/// </summary>
		public byte[] Pack(byte[] file)
		{
			return ServerDataManager.Compress(file);
		}

		public string Base85(byte[] packed)
		{
			return ServerDataManager.Base85Encode(packed);
		}
	}
}
