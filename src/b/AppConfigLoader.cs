using System.Linq;
using App.Ipc;
using AppCore;

namespace b
{
	// The application's configuration: the package of this build (the AppConfig package of the project's selected
	// package and this platform), its game id, the build info, and the game server's address.
	public class AppConfigLoader : State
	{
		private XmlAppPackage package;
		private XmlBuildInfo buildInfo;

		public XmlAppPackage MY
		{
			get { return package ?? (package = ConfigApp.Get<XmlAppSectionPackages>().GetPackageTemplate(GameLog.b(), GameLog.H().BsSelectedPackage)); }
		}

		public string MX
		{
			get { return ((XmlGameSettings)MY.GameSettings).GameId; }
		}

		public XmlBuildInfo MW
		{
			get { return buildInfo ?? (buildInfo = VersionFile.ReadVersion()); }
		}

		// the game server: the launch parameter "-server URL", else the package's server of the project's server type
		public string d()
		{
			string url = GameLog.c("server");
			if (!string.IsNullOrEmpty(url)) {
				return url;
			}
			XmlAppServer server = MY.Servers.FirstOrDefault(s => s.Type == (ServerType)GameLog.h().GsServer) ?? MY.Servers.FirstOrDefault();
			return server != null ? server.Url.Trim() : string.Empty;
		}
	}
}
