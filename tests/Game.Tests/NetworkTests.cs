/*
 * Tests the client's network layer. The ghost-server protocol talks over HTTP to an in-process
 * GameServer.Server for logins, batches, error replies, escaping and qualification runs; reply
 * lines are also parsed directly, and a raw TCP listener answers with a repeated header. Further
 * tests cover the transfer state's login, the pipe clients, and the batch order of the stream
 * protocol. StartServer, Login, Send and Pump are shared: Send puts commands in one Request, and
 * Pump calls the protocol's Update until the expected results or events arrive or 10 seconds pass.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AdLoading;
using App.Ipc;
using App.Services;
using AppCore;
using Client;
using GameServer;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class NetworkTests
	{
		// the state that owns the connection: keeps the events and command results it is told of
		private class Owner : State
		{
			/// <summary>
			/// Every event given to the state, in arrival order; Login looks in it for a
			/// ConnectedEvent or CommandErrorEvent.
			/// </summary>
			public readonly List<object> Events = new List<object>();
			/// <summary>
			/// Each command result, cast to NetworkCommand; Send waits on this list's count.
			/// </summary>
			public readonly List<NetworkCommand> Results = new List<NetworkCommand>();

			public override void OnEvent(object evt, ref bool handled)
			{
				Events.Add(evt);
			}

			public override void OnCommandResult(object result)
			{
				Results.Add((NetworkCommand)result);
			}
		}

		/// <summary>
		/// Update is called every 2 ms until the condition holds or 10 seconds pass; the final
		/// assertion turns a timeout into a test failure.
		/// </summary>
		private static void Pump(GhostserverProtocol protocol, System.Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 10000) {
				protocol.Update();
				Thread.Sleep(2);
			}
			Assert.True(done());
		}

		/// <summary>
		/// All commands go into one Request, so they are sent as one batch, and each gets the owner
		/// so its result lands in owner.Results. The count is taken before enqueuing: with 2
		/// results already and 3 commands sent, Pump waits for 5.
		/// </summary>
		private static void Send(GhostserverProtocol protocol, Owner owner, params NetworkCommand[] commands)
		{
			Request request = new Request();
			foreach (NetworkCommand command in commands) {
				command.Owner = owner;
				request.AddCommand(command);
			}
			int count = owner.Results.Count;
			protocol.Enqueue(request);
			Pump(protocol, () => owner.Results.Count == count + commands.Length);
		}

		// registers anna, or another player (without a session), and logs her in
		private static GhostserverProtocol Login(Server server, Owner owner, string password, string nick = "anna")
		{
			string url = "http://127.0.0.1:" + server.Port + "/sc13/server";
			// A protocol opened with false is used only to create the account; the account always
			// gets the password "secret" and location 3, whatever password is passed for the
			// login.
			GhostserverProtocol register = new GhostserverProtocol(new HttpConnection(owner), url, 0);
			register.Open(false);
			Send(register, owner, new CreateAccountCommand(null, new RegisterData { Nick = nick, Password = "secret", Email = nick + "@example.org", Location = 3 }));
			// The registration's result is read as the owner's first result.
			Assert.False(owner.Results[0].HasError());

			GhostserverProtocol protocol = new GhostserverProtocol(new HttpConnection(owner), url, 0) { Nickname = nick, Password = password, ClientName = "edition" };
			protocol.Open(true);
			// The protocol is returned whether the login succeeded or failed; the caller checks
			// which event arrived.
			Pump(protocol, () => owner.Events.Exists(e => e is ConnectedEvent || e is CommandErrorEvent));
			return protocol;
		}

		private static Server StartServer()
		{
			// Started on port 0; URLs are built from server.Port.
			Server server = new Server { Log = null };
			server.Start(0);
			return server;
		}

		[Fact]
		public void LogsInAndSendsATwoCommandBatch()
		{
			Server server = StartServer();
			Owner owner = new GameObject("owner").AddComponent<Owner>();
			GhostserverProtocol protocol = Login(server, owner, "secret");
			Assert.Contains(owner.Events, e => e is ConnectedEvent);
			Assert.True(protocol.Name());
			Assert.Equal("anna", protocol.Nickname);
			// A plain login with no social network gives SocialNetworkType -1.
			Assert.Equal(-1, protocol.SocialNetworkType);

			GetCompetitionCalendarRequest calendar = new GetCompetitionCalendarRequest(null, "edition");
			LocationCommand location = new LocationCommand();
			// The two commands travel as one batch; the location answered is 3, as given at
			// registration in Login.
			Send(protocol, owner, calendar, location);
			Assert.False(calendar.HasError());
			Assert.Equal(1, calendar.GetFieldCount());
			Assert.Null(calendar.EditionName);
			Assert.False(location.HasError());
			Assert.Equal(3, location.Location);
			server.Stop();
		}

		[Fact]
		public void AnErrorReplyReachesTheCommand()
		{
			Server server = StartServer();
			Owner owner = new GameObject("owner").AddComponent<Owner>();
			GhostserverProtocol protocol = Login(server, owner, "secret");
			DeletePrivateTournamentRequest delete = new DeletePrivateTournamentRequest(null, 99);
			Send(protocol, owner, delete);
			Assert.True(delete.HasError());
			Assert.Equal(NetworkCommand.ErrorCodes.ERROR_NOTOURNAMENT, delete.GetErrorCode());
			Assert.Equal("no private tournament 99", delete.GetErrorMessage());

			Owner other = new GameObject("other").AddComponent<Owner>();
			// A second connection, to the root path with a wrong password: its first event must be
			// a CommandErrorEvent carrying the wrong-password code and message.
			protocol = new GhostserverProtocol(new HttpConnection(other), "http://127.0.0.1:" + server.Port + "/", 0) { Nickname = "anna", Password = "wrong" };
			protocol.Open(true);
			Pump(protocol, () => other.Events.Count > 0);
			CommandErrorEvent error = Assert.IsType<CommandErrorEvent>(other.Events[0]);
			Assert.Equal(NetworkCommand.ErrorCodes.ERROR_WRONGPASSWORD, error.ErrorCode);
			Assert.Equal("wrong password", error.ErrorMessage);
			server.Stop();
		}

		[Fact]
		public void EscapesSeparatorsAndLineBreaksBothWays()
		{
			Server server = StartServer();
			Owner owner = new GameObject("owner").AddComponent<Owner>();
			GhostserverProtocol protocol = Login(server, owner, "secret");
			string text = "a=1&b=2; c\\d\nnext line";
			// Each special character becomes a backslash and its decimal code: '=' is \61, '&'
			// \38, ';' \59, '\' \92 and the line break \10, so "a=1" turns into "a\611".
			Assert.Equal("a\\611\\38b\\612\\59 c\\92d\\10next line", protocol.Escape(text));
			Assert.Equal(text, protocol.Unescape(protocol.Escape(text)));

			// The text is stored on the server as the appearance, then read back by a sync, and
			// must come back unchanged.
			Send(protocol, owner, new ProfileDataCommand(Property.APPEARANCE, text));
			ProfileSyncCommand sync = new ProfileSyncCommand();
			Send(protocol, owner, sync);
			Assert.Equal(text, sync.Properties[Property.APPEARANCE]);
			server.Stop();
		}

		[Fact]
		public void ReadsRankingRowsAndReplies()
		{
			VehicleSettingsGroup.ParticipantEntry entry = new VehicleSettingsGroup.ParticipantEntry();
			// Field order in a row: position, nickname, edition, location, best time, percentage,
			// social nickname.
			Assert.True(entry.Parse("(2,anna,edition,3,61234,50,Anna B)"));
			Assert.Equal(2, entry.Position);
			Assert.Equal("anna", entry.Nickname);
			Assert.Equal("edition", entry.Edition);
			Assert.Equal(3, entry.Location);
			Assert.Equal(61234, entry.BestTime);
			Assert.Equal(50f, entry.Percentage);
			Assert.Equal("Anna B", entry.SocialNick);
			Assert.False(new VehicleSettingsGroup.ParticipantEntry().Parse("(x,anna)"));

			Owner owner = new GameObject("owner").AddComponent<Owner>();
			// The URL is never contacted: the reply lines are fed straight to
			// ProcessResponseLines.
			GhostserverProtocol protocol = new GhostserverProtocol(new HttpConnection(owner), "http://127.0.0.1:1/", 0);
			VehicleSettingsGroup ranking = new VehicleSettingsGroup(null, 1, 0, 9, GameMode.DEFAULT, VehicleSettingsGroup.LocationMode.Available);
			Request request = new Request();
			request.AddCommand(ranking);
			// Two rows go into OnlineRanks in the order given, bert's with an empty social
			// nickname after the last comma, and "()" leaves OtherRanks empty.
			protocol.ProcessResponseLines("ranking;0;((1,bert,edition,4,60000,50,),(2,anna,edition,3,61234,100,Anna B));()\n", request);
			Assert.False(ranking.HasError());
			Assert.Equal(new[] { "bert", "anna" }, ranking.OnlineRanks.ConvertAll(r => r.Nickname));
			Assert.Equal(61234, ranking.OnlineRanks[1].Time);
			Assert.Empty(ranking.OtherRanks);

			// an empty entry in a player list is an invalid answer, not a crash
			FindPlayersRequest players = new FindPlayersRequest(null, "a");
			request = new Request();
			request.AddCommand(players);
			protocol.ProcessResponseLines("findplayers;0;((1,anna),,(2,bert))\n", request);
			Assert.True(players.HasError());
		}

		// a reply whose header comes twice (two cookies) is read
		[Fact]
		public void AHeaderSentTwiceIsRead()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The accept callback reads the request once, up to 4096 bytes, then writes a fixed
			// reply with two Set-Cookie headers and a two-byte body.
			listener.BeginAcceptTcpClient(result => {
				using (TcpClient client = listener.EndAcceptTcpClient(result)) {
					client.GetStream().Read(new byte[4096], 0, 4096);
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nSet-Cookie: a=1\r\nSet-Cookie: b=2\r\nContent-Length: 2\r\n\r\nok");
					client.GetStream().Write(reply, 0, reply.Length);
				}
			}, null);
			SimpleHttpRequest http = new SimpleHttpRequest();
			// A one-byte body is sent to the listener's port; the loop waits up to 10 seconds for
			// IsDone.
			http.Start("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", new byte[] { 1 });
			Stopwatch watch = Stopwatch.StartNew();
			while (!http.IsDone() && watch.ElapsedMilliseconds < 10000) {
				Thread.Sleep(2);
			}
			Assert.Null(http.Error());
			Assert.Equal("ok", Encoding.ASCII.GetString(http.ResponseBody()));
			listener.Stop();
		}

		// the transfer state logs in with the client version and the user's language; the back key before its
		// dialog shows (the first second) is taken and does nothing
		[Fact]
		public void TheTransferStateLogsInWithTheClientVersion()
		{
			ConfigApp.Load();
			EditionState edition = State.GetState<EditionState>();
			edition.SelectEdition("SC13");
			if (Audio.AppHost.Get() == null) {
				new GameObject("Game").AddComponent<Audio.AppHost>().OnEnable();
			}
			Server server = StartServer();
			// anna must exist on this server before the transfer state logs in as her.
			Login(server, new GameObject("owner").AddComponent<Owner>(), "secret");
			XmlAppServer shipped = edition.Package.Servers[0];
			string url = shipped.Url;
			// The edition's first server is pointed at the test server; its shipped URL is put
			// back at the end.
			shipped.Url = "http://127.0.0.1:" + server.Port + "/sc13/server";
			NetworkTransferState transfer = State.GetState<NetworkTransferState>();
			transfer.Login("anna", "secret");
			Audio.AppHost.Get().AddChild(transfer);
			bool handled = false;
			transfer.OnEvent(new EscapeKeyPress(), ref handled);
			Assert.True(handled);
			GhostserverProtocol protocol = transfer.Request;
			// Runs the transfer state's protocol until the state is no longer open.
			Pump(protocol, () => !transfer.IsOpen());
			Assert.True(protocol.Name());
			Assert.Equal(edition.GetClientVersion(), protocol.ClientVersion);
			Assert.Equal(State.GetState<App.Menus.UserConfigState>().b().Language, protocol.ClientLanguage);
			shipped.Url = url;
			server.Stop();
		}

		// the host side of the pipe: each call is answered with the line set
		private class PipeHost : ProtocolClient
		{
			public string Answer;

			/// <summary>
			/// The line set is returned once; every later read gives an empty string. WriteLine
			/// below takes any line and reports success.
			/// </summary>
			protected override bool ReadLine(out string line)
			{
				line = Answer;
				Answer = string.Empty;
				return true;
			}

			protected override bool WriteLine(string line)
			{
				return true;
			}
		}

		[Fact]
		public void APipeRequestWithoutAHandleFails()
		{
			PipeHost host = new PipeHost { Answer = "<OK;x;7\n" };
			// "<OK;x;7" yields 7, while "<OK;7", with no field before the number, yields -1.
			Assert.Equal(7, host.SendRequest("Compile", "a", null));
			host.Answer = "<OK;7\n";
			Assert.Equal(-1, host.SendRequest("Compile", "a", null));
		}

		// the Unix pipe client (macOS's libc, here Linux's) sends a request on one pipe and reads its answer from the other
		[Fact]
		public void AUnixPipeCarriesARequestAndItsAnswer()
		{
			// Imports of "libc.dylib" from the assembly of NativeMethods load Linux's libc.so.6
			// instead; for other names IntPtr.Zero leaves the usual lookup in place.
			NativeLibrary.SetDllImportResolver(typeof(NativeMethods).Assembly, (name, assembly, path) => name == "libc.dylib" ? NativeLibrary.Load("libc.so.6") : System.IntPtr.Zero);
			using (AnonymousPipeServerStream toClient = new AnonymousPipeServerStream(PipeDirection.Out))
			using (AnonymousPipeServerStream fromClient = new AnonymousPipeServerStream(PipeDirection.In)) {
				UnixPipeClient client = new UnixPipeClient();
				// The client ends of the two anonymous pipes are passed as integer handles to the
				// private ConnectInternal: first the one the client reads from, then the one it
				// writes to.
				object[] pipes = { int.Parse(toClient.GetClientHandleAsString()), int.Parse(fromClient.GetClientHandleAsString()) };
				Assert.True((bool)typeof(UnixPipeClient).GetMethod("ConnectInternal", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, pipes));
				byte[] answer = Encoding.ASCII.GetBytes("<OK;x;7\n");
				// The answer is written before the request is sent, so the client's read finds it
				// waiting.
				toClient.Write(answer, 0, answer.Length);
				Assert.Equal(7, client.SendRequest("Compile", "a", null));
				byte[] sent = new byte[64];
				// The request the client wrote must be the single line "<SendRequest;Compile;a".
				Assert.Equal("<SendRequest;Compile;a\n", Encoding.ASCII.GetString(sent, 0, fromClient.Read(sent, 0, sent.Length)));
			}
		}

		// a stream connection: keeps what is sent, hands on what the test lets arrive
		private class Stream : Connection
		{
			public readonly List<string> Sent = new List<string>();
			public readonly Queue<byte[]> Arriving = new Queue<byte[]>();

			public Stream(State owner) : base(owner)
			{
			}

			/// <summary>
			/// Always connected; Receive hands out one queued chunk per call, or null when none is
			/// left.
			/// </summary>
			public override ConnectionState GetState() { return ConnectionState.CONNECTED; }
			public override void Open(string host, int port, string user, string password) { }
			public override void Send(byte[] data) { Sent.Add(Encoding.UTF8.GetString(data)); }
			public override bool Update() { return true; }
			public override byte[] Receive() { return Arriving.Count > 0 ? Arriving.Dequeue() : null; }
			public override void Disconnect() { }
			public override void Close() { }
			public override void ClearError() { }
		}

		// the stream protocol answers a lone batch, and sends a waiting batch once the one before is answered
		[Fact]
		public void TheStreamProtocolAnswersEachBatchInTurn()
		{
			Owner owner = new GameObject("owner").AddComponent<Owner>();
			Stream stream = new Stream(owner);
			MmxProtocol protocol = new MmxProtocol(stream, "lobby", 1);
			NetworkCommand[] commands = new NetworkCommand[3];
			// Only c0 gets a reply queued before the one Update inside the loop; c1 then goes out,
			// while c2 waits because c1 is unanswered, as the Sent list after the loop shows.
			for (int i = 0; i < 3; i++) {
				commands[i] = new NetworkCommand(owner, "c" + i);
				commands[i].A("n", i);
				Request request = new Request();
				request.AddCommand(commands[i]);
				protocol.Enqueue(request);
				if (i == 0) {
					stream.Arriving.Enqueue(Encoding.UTF8.GetBytes("1reply=0"));
					protocol.Update();
				}
			}
			Assert.Equal(new[] { "n=0", "n=1" }, stream.Sent);
			stream.Arriving.Enqueue(Encoding.UTF8.GetBytes("1reply=1"));
			// Once c1's reply is read, the waiting batch with c2 is sent.
			protocol.Update();
			Assert.Equal(new[] { "n=0", "n=1", "n=2" }, stream.Sent);
			stream.Arriving.Enqueue(Encoding.UTF8.GetBytes("1reply=2"));
			protocol.Update();
			// All three results reach the owner, in the order the commands were enqueued.
			Assert.Equal(commands, owner.Results);
			string reply;
			// The third reply's field "reply" is read from the stream as "2".
			Assert.True(commands[2].GetField("reply", out reply));
			Assert.Equal("2", reply);
		}

		// a qualification run: the entry, the result with its replay, the ranking, and the validator's list of results
		private static int Qualify(GhostserverProtocol protocol, Owner owner, int time)
		{
			EntryCommand entry = new EntryCommand(null, 1, 3, GameMode.DEFAULT);
			Send(protocol, owner, entry);
			Assert.False(entry.HasError());
			Assert.True(entry.TimeLimit > 0);
			App.Menu.RaceData race = new App.Menu.RaceData();
			// The replay carries the entry's id as its credit and the run's time; it is serialised
			// into the submitted payload.
			race.Credit = entry.EntryId;
			race.FinalTime = time;
			SubmitResultCommand submit = new SubmitResultCommand(null, new SubmitResultCommand.ResultPayload { Credit = race.Credit, Data = race.Serialize(), Time = race.FinalTime });
			Send(protocol, owner, submit);
			Assert.False(submit.HasError());
			return entry.EntryId;
		}

		[Fact]
		public void ASubmittedRunIsRankedAndItsReplayLoadsInTheValidator()
		{
			Server server = StartServer();
			Owner owner = new GameObject("owner").AddComponent<Owner>();
			GhostserverProtocol anna = Login(server, owner, "secret");
			int entryId = Qualify(anna, owner, 61234);
			Owner other = new GameObject("other").AddComponent<Owner>();
			// bert's 60000 beats anna's 61234, so he must rank first.
			Qualify(Login(server, other, "secret", "bert"), other, 60000);

			VehicleSettingsGroup ranking = new VehicleSettingsGroup(null, 1, 3, 9, GameMode.DEFAULT, VehicleSettingsGroup.LocationMode.Available);
			GhostSettings ghost = new GhostSettings(null, GhostSettings.GhostModes.BEST, string.Empty, 1, 3, GameMode.DEFAULT);
			GetUncheckedGamesCommand results = new GetUncheckedGamesCommand(null, 1, 3, 10, 0, 1, 1, GameMode.DEFAULT);
			Send(anna, owner, ranking, ghost, results);
			Assert.Equal(new[] { "bert", "anna" }, ranking.OnlineRanks.ConvertAll(r => r.Nickname));
			Assert.Equal(61234, ranking.OnlineRanks[1].Time);
			App.Menu.RaceData replay;
			// The best ghost is bert's run, whose replay loads with time 60000.
			Assert.True(App.Menu.RaceData.TryLoad(ghost.GhostData, out replay));
			Assert.Equal(60000, replay.FinalTime);
			// anna's record is found by its time, and its replay must carry her entry id as its
			// credit.
			CheckedGameRecord annas = results.Games.Find(g => g.FinalTime == 61234);
			Assert.True(App.Menu.RaceData.TryLoad(annas.ReplayData, out replay));
			Assert.Equal(entryId, replay.Credit);
			server.Stop();
		}
	}
}
