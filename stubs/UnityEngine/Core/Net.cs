// Stand-in for the Unity engine (UnityEngine): SceneManager over the host's scene table, WWW/WWWForm doing real
// HTTP on a background thread, and AndroidJavaClass/AndroidJavaObject (not available under Mono: they throw).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly int index;
		internal Scene(int index) { this.index = index; }
		public int buildIndex => index;
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => Runtime.activeScene;
		public static void LoadScene(int sceneBuildIndex) => EngineHost.loadScene(sceneBuildIndex);
		public static void LoadScene(string sceneName) => LoadScene(indexOf(sceneName));
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			var op = new AsyncOperation { buildIndex = sceneBuildIndex, requestFrame = Runtime.frameCount };
			Runtime.asyncLoads.Add(op);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(indexOf(sceneName));
		static int indexOf(string name)
		{
			foreach (var s in Runtime.scenes.Values) if (s.name == name) return s.index;
			return -1;
		}
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();
		public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public byte[] data => Encoding.UTF8.GetBytes(body.ToString());
	}

	// GET, or POST of the form, on a background thread; yield it in a coroutine to wait for isDone.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		volatile bool done;
		byte[] result = new byte[0];
		string err;
		public readonly string url;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var t = new Thread(() => fetch(postData, headers)) { IsBackground = true, Name = "WWW" };
			t.Start();
		}

		void fetch(byte[] post, Dictionary<string, string> headers)
		{
			try {
				var req = (HttpWebRequest)WebRequest.Create(url);
				if (post != null) {
					req.Method = "POST";
					req.ContentType = headers != null && headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/x-www-form-urlencoded";
					req.ContentLength = post.Length;
					using (Stream s = req.GetRequestStream()) s.Write(post, 0, post.Length);
				}
				using (var res = (HttpWebResponse)req.GetResponse()) result = read(res);
			} catch (WebException e) {
				var res = e.Response as HttpWebResponse;
				if (res != null) { using (res) { result = read(res); err = (int)res.StatusCode + " " + res.StatusDescription; } }
				else err = e.Message;
			} catch (Exception e) {
				err = e.Message;
			} finally { done = true; }
		}

		static byte[] read(HttpWebResponse res)
		{
			using (Stream s = res.GetResponseStream()) using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
		}

		public override bool keepWaiting => !done;
		public string error => done ? err : null;
		public string text => done ? Encoding.UTF8.GetString(result) : "";
		public void Dispose() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		protected static Exception unavailable() => new Exception("Android Java is not available");
		protected AndroidJavaObject() { }
		public T Call<T>(string methodName, params object[] args) { throw unavailable(); }
		public void CallStatic(string methodName, params object[] args) { throw unavailable(); }
		public T Get<T>(string fieldName) { throw unavailable(); }
		public T GetStatic<T>(string fieldName) { throw unavailable(); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		/// <summary>
		/// Every class name throws here, so no AndroidJavaClass is ever made; in Unity on Android
		/// the constructor looks up the named Java class instead.
		/// </summary>
		public AndroidJavaClass(string className) { throw unavailable(); }
	}
}
