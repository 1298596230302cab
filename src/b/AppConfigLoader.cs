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

		public XmlAppPackage Package
		{
			// Looked up on first use and cached. A null result is not cached, so the lookup
			// repeats on the next access.
			get { return package ?? (package = ConfigApp.Get<XmlAppSectionPackages>().GetPackageTemplate(GameLog.b(), GameLog.GetApplicationSection().BsSelectedPackage)); }
		}

		public string GameId
		{
			// Throws when the package's settings are not XmlGameSettings.
			get { return ((XmlGameSettings)Package.GameSettings).GameId; }
		}

		public XmlBuildInfo BuildInfo
		{
			get { return buildInfo ?? (buildInfo = VersionFile.ReadVersion()); }
		}

		// the game server: the launch parameter "-server URL", else the package's server of the project's server type
		public string GetServerUrl()
		{
			string url = GameLog.GetLaunchArgument("server");
			if (!string.IsNullOrEmpty(url)) {
				return url;
			}
			// A package with no server of the configured type uses its first server. With no
			// servers at all, the result is an empty string.
			XmlAppServer server = Package.Servers.FirstOrDefault(s => s.Type == (ServerType)GameLog.GetApplicationSettings().GsServer) ?? Package.Servers.FirstOrDefault();
			return server != null ? server.Url.Trim() : string.Empty;
		}
	}
}
