// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): real HTTP through System.Net.Http. A WWW
// starts its request at once on a background task and is done when the answer is in (isDone may be
// polled from any thread); it can be yielded from a coroutine. A form with binary data is posted as
// multipart/form-data, as the engine does. file:// URLs read the local file; jar:file://<package>!/<entry>
// URLs (Android's streaming assets) read the entry under the folder that stands for the package.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static HttpClient client = new HttpClient();

		CancellationTokenSource cancel = new CancellationTokenSource();
		byte[] data = new byte[0];
		string errorText;
		volatile bool done;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			HttpContent content = form != null ? form.CreateContent() : null;
			Task.Run(() => Fetch(url, content));
		}

		public bool isDone {
			get { return done; }
		}

		public float progress {
			get { return done ? 1f : 0f; }
		}

		// Null when the request succeeded.
		public string error {
			get { return done ? errorText : null; }
		}

		public byte[] bytes {
			get { return done ? data : new byte[0]; }
		}

		public string text {
			get {
				byte[] b = bytes;
				int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return System.Text.Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}

		public override bool keepWaiting {
			get { return !done; }
		}

		// Stops a request still running.
		public void Dispose()
		{
			cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		async Task Fetch(string address, HttpContent content)
		{
			try {
				int entry = address.IndexOf("!/", StringComparison.Ordinal);
				Uri uri = new Uri(address);
				if (uri.Scheme == "jar" && entry > 0) {
					data = File.ReadAllBytes(new Uri(address.Substring(4, entry - 4)).LocalPath + address.Substring(entry + 1));
				} else if (uri.IsFile) {
					data = File.ReadAllBytes(uri.LocalPath);
				} else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) {
					HttpRequestMessage request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, uri);
					request.Content = content;
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token)) {
						data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						if (!response.IsSuccessStatusCode) {
							errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				} else {
					errorText = "Unsupported URL: " + address;
				}
			} catch (Exception e) {
				data = new byte[0];
				errorText = e is OperationCanceledException ? "Aborted" : e.Message;
			}
			done = true;
		}
	}

	public sealed class WWWForm
	{
		MultipartFormDataContent parts = new MultipartFormDataContent();

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			ByteArrayContent part = new ByteArrayContent(contents);
			part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
			parts.Add(part, fieldName, fileName ?? fieldName + ".dat");
		}

		internal HttpContent CreateContent()
		{
			return parts;
		}
	}
}
