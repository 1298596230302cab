// Stand-in for the Unity engine: WWW, a real http fetch in the background.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public partial class WWW
	{
		/// <summary>
		/// In this stub a request gives up after 30 seconds and reports the exception's message as
		/// its error.
		/// </summary>
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private static int inFlight;

		private volatile bool done;
		private string failure;
		private byte[] data = new byte[0];

		// For the player stand-in: how many requests have not finished yet.
		public static int InFlight { get { return Volatile.Read(ref inFlight); } }

		public WWW(string url)
		{
			this.url = url;
			Interlocked.Increment(ref inFlight);
			client.GetAsync(url).ContinueWith(task =>
			{
				try
				{
					HttpResponseMessage response = task.Result;
					data = response.Content.ReadAsByteArrayAsync().Result;
					if (!response.IsSuccessStatusCode)
					{
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					failure = (e.GetBaseException() ?? e).Message;
				}
				finally
				{
					done = true;
					Interlocked.Decrement(ref inFlight);
				}
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return done ? new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') : string.Empty; } }

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
