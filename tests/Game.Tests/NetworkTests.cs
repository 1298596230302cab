using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AdLoading;
using App.Services;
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
			public readonly List<object> Events = new List<object>();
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

		private static void Pump(GhostserverProtocol protocol, System.Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 10000) {
				protocol.Update();
				Thread.Sleep(2);
			}
			Assert.True(done());
		}

		private static void Send(GhostserverProtocol protocol, Owner owner, params NetworkCommand[] commands)
		{
			Request request = new Request();
			foreach (NetworkCommand command in commands) {
				command.abr = owner;
				request.A(command);
			}
			int count = owner.Results.Count;
			protocol.Enqueue(request);
			Pump(protocol, () => owner.Results.Count == count + commands.Length);
		}

		// registers anna, or another player (without a session), and logs her in
		private static GhostserverProtocol Login(Server server, Owner owner, string password, string nick = "anna")
		{
			string url = "http://127.0.0.1:" + server.Port + "/sc13/server";
			GhostserverProtocol register = new GhostserverProtocol(new FK(owner), url, 0);
			register.Open(false);
			Send(register, owner, new Eh(null, new RegisterData { XN = nick, Xi = "secret", XI = nick + "@example.org", XM = 3 }));
			Assert.False(owner.Results[0].E());

			GhostserverProtocol protocol = new GhostserverProtocol(new FK(owner), url, 0) { Nickname = nick, Password = password, ClientName = "edition" };
			protocol.Open(true);
			Pump(protocol, () => owner.Events.Exists(e => e is ConnectedEvent || e is CommandErrorEvent));
			return protocol;
		}

		private static Server StartServer()
		{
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
			Assert.Equal(-1, protocol.ServerSequence);

			GetCompetitionCalendarRequest calendar = new GetCompetitionCalendarRequest(null, "edition");
			LocationCommand location = new LocationCommand();
			Send(protocol, owner, calendar, location);
			Assert.False(calendar.E());
			Assert.Equal(1, calendar.D());
			Assert.Null(calendar.EditionName);
			Assert.False(location.E());
			Assert.Equal(3, location.wD);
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
			Assert.True(delete.E());
			Assert.Equal(NetworkCommand.ErrorCodes.ERROR_NOTOURNAMENT, delete.a());
			Assert.Equal("no private tournament 99", delete.B());

			Owner other = new GameObject("other").AddComponent<Owner>();
			protocol = new GhostserverProtocol(new FK(other), "http://127.0.0.1:" + server.Port + "/", 0) { Nickname = "anna", Password = "wrong" };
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
			Assert.Equal("a\\611\\38b\\612\\59 c\\92d\\10next line", protocol.Escape(text));
			Assert.Equal(text, protocol.Unescape(protocol.Escape(text)));

			Send(protocol, owner, new ProfileDataCommand(Property.APPEARANCE, text));
			ProfileSyncCommand sync = new ProfileSyncCommand();
			Send(protocol, owner, sync);
			Assert.Equal(text, sync.wP[Property.APPEARANCE]);
			server.Stop();
		}

		[Fact]
		public void ReadsRankingRowsAndReplies()
		{
			VehicleSettingsGroup.ParticipantEntry entry = new VehicleSettingsGroup.ParticipantEntry();
			Assert.True(entry.A("(2,anna,edition,3,61234,50,Anna B)"));
			Assert.Equal(2, entry.Position);
			Assert.Equal("anna", entry.Nickname);
			Assert.Equal("edition", entry.Edition);
			Assert.Equal(3, entry.Location);
			Assert.Equal(61234, entry.BestTime);
			Assert.Equal(50f, entry.Percentage);
			Assert.Equal("Anna B", entry.SocialNick);
			Assert.False(new VehicleSettingsGroup.ParticipantEntry().A("(x,anna)"));

			Owner owner = new GameObject("owner").AddComponent<Owner>();
			GhostserverProtocol protocol = new GhostserverProtocol(new FK(owner), "http://127.0.0.1:1/", 0);
			VehicleSettingsGroup ranking = new VehicleSettingsGroup(null, 1, 0, 9, GameMode.DEFAULT, VehicleSettingsGroup.LocationMode.Available);
			Request request = new Request();
			request.A(ranking);
			protocol.ProcessResponseLines("ranking;0;((1,bert,edition,4,60000,50,),(2,anna,edition,3,61234,100,Anna B));()\n", request);
			Assert.False(ranking.E());
			Assert.Equal(new[] { "bert", "anna" }, ranking.OnlineRanks.ConvertAll(r => r.Nickname));
			Assert.Equal(61234, ranking.OnlineRanks[1].Time);
			Assert.Empty(ranking.OtherRanks);
		}

		// a qualification run: the entry, the result with its replay, the ranking, and the validator's list of results
		private static int Qualify(GhostserverProtocol protocol, Owner owner, int time)
		{
			EntryCommand entry = new EntryCommand(null, 1, 3, GameMode.DEFAULT);
			Send(protocol, owner, entry);
			Assert.False(entry.E());
			Assert.True(entry.TimeLimit > 0);
			App.Menu.RaceData race = new App.Menu.RaceData();
			race.Credit = entry.EntryId;
			race.FinalTime = time;
			SubmitResultCommand submit = new SubmitResultCommand(null, new SubmitResultCommand.ResultPayload { Credit = race.Credit, Data = race.Serialize(), Time = race.FinalTime });
			Send(protocol, owner, submit);
			Assert.False(submit.E());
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
			Qualify(Login(server, other, "secret", "bert"), other, 60000);

			VehicleSettingsGroup ranking = new VehicleSettingsGroup(null, 1, 3, 9, GameMode.DEFAULT, VehicleSettingsGroup.LocationMode.Available);
			GhostSettings ghost = new GhostSettings(null, GhostSettings.GhostModes.BEST, string.Empty, 1, 3, GameMode.DEFAULT);
			Ef results = new Ef(null, 1, 3, 10, 0, 1, 1, GameMode.DEFAULT);
			Send(anna, owner, ranking, ghost, results);
			Assert.Equal(new[] { "bert", "anna" }, ranking.OnlineRanks.ConvertAll(r => r.Nickname));
			Assert.Equal(61234, ranking.OnlineRanks[1].Time);
			App.Menu.RaceData replay;
			Assert.True(App.Menu.RaceData.TryLoad(ghost.GhostData, out replay));
			Assert.Equal(60000, replay.FinalTime);
			CheckedGameRecord annas = results.XA.Find(g => g.XB == 61234);
			Assert.True(App.Menu.RaceData.TryLoad(annas.XD, out replay));
			Assert.Equal(entryId, replay.Credit);
			server.Stop();
		}
	}
}
