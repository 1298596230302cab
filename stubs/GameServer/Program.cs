// Stand-in for the game's server: the console start, `dotnet run --project stubs/GameServer -- --port N`.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8000;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
					i++;
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port N]");
					return 2;
				}
			}

			Server server = new Server();
			server.Start(port);
			Console.WriteLine("listening on http://127.0.0.1:" + server.Port + "/");

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
