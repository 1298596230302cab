// Stand-in for the game's server: HTTP on 127.0.0.1, the request/reply lines of GhostserverProtocol, sessions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	public partial class Server
	{
		// The codes of GhostserverProtocol.HttpProtocolErrors; GROUP_EXISTS is this server's choice (see README-protocol.md).
		public const int OK = 0, NOTAUTHORIZED = 1, NEWSESSIONID = 2, WRONGNICKNAME = 4, WRONGPASSWORD = 5, ILLEGALTIMESTAMP = 6,
			WRONGARGUMENTS = 7, INVALIDCREDIT = 13, NOTOURNAMENT = 14, WRONGCOMMAND = 15, NICK_TAKEN = 47, GROUP_EXISTS = 49;

		private const int MaxHead = 64 * 1024;
		private const int MaxBody = 64 * 1024 * 1024;

		// The server's clock (UTC); tests may replace it.
		public Func<DateTime> Clock = () => DateTime.UtcNow;

		// One line per command goes here; null for none.
		public TextWriter Log = Console.Out;

		private readonly object gate = new object();
		private readonly Dictionary<string, Func<Call, string[]>> handlers;
		private TcpListener listener;
		private Thread acceptThread;

		public int Port { get; private set; }

		public Server()
		{
			handlers = CreateHandlers();
		}

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer" };
			acceptThread.Start();
		}

		public void Stop()
		{
			if (listener == null)
				return;
			listener.Stop();
			acceptThread.Join(2000);
			listener = null;
		}

		// Answers one request body (the POST body the client sends) with the reply body.
		public string Answer(string body)
		{
			lock (gate)
			{
				StringBuilder reply = new StringBuilder();
				User user = null;
				string[] lines = body.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					// The last line is the client's request hash (Compressor); it is not checked.
					if (lines[i].Length == 0 || !lines[i].StartsWith("command=", StringComparison.Ordinal))
						continue;
					Call call = Parse(lines[i]);
					call.User = user;
					int code = Execute(call, reply);
					if (call.Name == "session")
					{
						if (code != OK)
							break;
						user = call.User;
					}
				}
				return reply.ToString();
			}
		}

		public static string Escape(string text)
		{
			text = text.Replace("\\", "\\92");
			text = text.Replace("=", "\\61");
			text = text.Replace("&", "\\38");
			text = text.Replace("\n", "\\10");
			text = text.Replace(";", "\\59");
			return text;
		}

		public static string Unescape(string text)
		{
			text = text.Replace("\\61", "=");
			text = text.Replace("\\38", "&");
			text = text.Replace("\\10", "\n");
			text = text.Replace("\\59", ";");
			text = text.Replace("\\92", "\\");
			return text;
		}

		private static Call Parse(string line)
		{
			Call call = new Call();
			string[] pairs = line.Split('&');
			call.Name = pairs[0].Substring("command=".Length);
			for (int i = 1; i < pairs.Length; i++)
			{
				int eq = pairs[i].IndexOf('=');
				string key = Unescape(eq < 0 ? pairs[i] : pairs[i].Substring(0, eq));
				call.Args[key] = eq < 0 ? string.Empty : Unescape(pairs[i].Substring(eq + 1));
			}
			return call;
		}

		private int Execute(Call call, StringBuilder reply)
		{
			int code = OK;
			string[] fields;
			Func<Call, string[]> handler;
			try
			{
				if (!handlers.TryGetValue(call.Name, out handler))
					throw new Failure(WRONGCOMMAND, "unknown command " + call.Name);
				fields = handler(call);
			}
			catch (Failure failure)
			{
				code = failure.Code;
				fields = new[] { failure.Message };
			}

			reply.Append(call.Name).Append(';').Append(code.ToString(CultureInfo.InvariantCulture));
			foreach (string field in fields)
				reply.Append(';').Append(Escape(field ?? string.Empty));
			reply.Append('\n');

			if (Log != null)
				Log.WriteLine(Clock().ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + (call.User != null ? call.User.Nick : "-") + " " + call.Name + " -> " + code + (code != OK ? " " + fields[0] : string.Empty));
			return code;
		}

		// session: clientname, version, nick, password, language, code (0 or the session id), counter, deviceid, device, platform, token.
		private string[] Session(Call c)
		{
			User u = FindUser(c.Get("nick"));
			if (u == null)
				throw new Failure(WRONGNICKNAME, "unknown nickname");
			if (u.Password != (c.Get("password") ?? string.Empty))
				throw new Failure(WRONGPASSWORD, "wrong password");
			if (!string.IsNullOrEmpty(c.Get("clientname")))
				u.Edition = c.Get("clientname");

			int code;
			string owner;
			if (!c.Int("code", out code) || code == 0 || !sessions.TryGetValue(code, out owner) || owner != u.Nick)
			{
				int id;
				do
					id = Random.Shared.Next(1, int.MaxValue);
				while (sessions.ContainsKey(id));
				sessions[id] = u.Nick;
				throw new Failure(NEWSESSIONID, Str(id));
			}
			c.User = u;
			bool facebook = !string.IsNullOrEmpty(u.FacebookId);
			return new[] { u.Nick, facebook ? "2" : "-1", u.FacebookId ?? string.Empty, u.FacebookName ?? string.Empty };
		}

		private void AcceptLoop()
		{
			TcpListener own = listener;
			while (true)
			{
				TcpClient client;
				try
				{
					client = own.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(client));
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					client.ReceiveTimeout = client.SendTimeout = 10000;
					NetworkStream stream = client.GetStream();
					MemoryStream received = new MemoryStream();
					byte[] buffer = new byte[65536];
					int headEnd = -1;
					while (headEnd < 0)
					{
						int n = stream.Read(buffer, 0, buffer.Length);
						if (n <= 0 || received.Length + n > MaxHead + MaxBody)
							return;
						received.Write(buffer, 0, n);
						headEnd = IndexOf(received.GetBuffer(), (int)received.Length, "\r\n\r\n");
						if (headEnd < 0 && received.Length > MaxHead)
							return;
					}

					string[] head = Encoding.ASCII.GetString(received.GetBuffer(), 0, headEnd).Split("\r\n");
					string[] requestLine = head[0].Split(' ');
					int length = 0;
					bool expectContinue = false;
					for (int i = 1; i < head.Length; i++)
					{
						int colon = head[i].IndexOf(':');
						if (colon < 0)
							continue;
						string name = head[i].Substring(0, colon).Trim();
						string value = head[i].Substring(colon + 1).Trim();
						if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
							int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out length);
						else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
							expectContinue = true;
					}

					if (requestLine.Length < 3 || requestLine[0] != "POST")
					{
						Send(stream, "405 Method Not Allowed", "the game server stand-in answers POST only\n");
						return;
					}
					if (length <= 0 || length > MaxBody)
					{
						Send(stream, "400 Bad Request", "a request body is required\n");
						return;
					}
					if (expectContinue && received.Length == headEnd + 4)
						stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));

					while (received.Length < headEnd + 4 + length)
					{
						int n = stream.Read(buffer, 0, buffer.Length);
						if (n <= 0)
							return;
						received.Write(buffer, 0, n);
					}
					string body = Encoding.UTF8.GetString(received.GetBuffer(), headEnd + 4, length);
					string answer = Answer(body);
					if (answer.Length == 0)
						Send(stream, "400 Bad Request", "no command in the request\n");
					else
						Send(stream, "200 OK", answer);
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
			}
		}

		// The client needs the reason phrase, at least one header, headers with ": " once and an exact Content-Length.
		private static void Send(NetworkStream stream, string status, string body)
		{
			byte[] data = Encoding.UTF8.GetBytes(body);
			string head = "HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(head));
			stream.Write(data);
			stream.Flush();
		}

		private static int IndexOf(byte[] data, int length, string text)
		{
			for (int i = 0; i + text.Length <= length; i++)
			{
				int j = 0;
				while (j < text.Length && data[i + j] == text[j])
					j++;
				if (j == text.Length)
					return i;
			}
			return -1;
		}

		private sealed class Call
		{
			public string Name;
			public Dictionary<string, string> Args = new Dictionary<string, string>();
			public User User;

			public string Get(string key)
			{
				string value;
				return Args.TryGetValue(key, out value) ? value : null;
			}

			public bool Int(string key, out int value)
			{
				return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			}

			public int Need(string key)
			{
				int value;
				if (!Int(key, out value))
					throw new Failure(WRONGARGUMENTS, "missing or bad argument " + key);
				return value;
			}
		}

		private sealed class Failure : Exception
		{
			public readonly int Code;

			public Failure(int code, string message) : base(message)
			{
				Code = code;
			}
		}
	}
}
