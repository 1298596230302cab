namespace AppCore
{
	// The project settings (ProjectOptions) as the code reads them through the log helpers.
	public static partial class GameLog
	{
		// the project's application section (GUI and build switches)
		public static XmlProjectSectionApplication GetApplicationSection()
		{
			return ConfigProject.Get<XmlProjectSectionApplication>();
		}

		// the runtime settings of the project: update manager, servers, runtime flags
		public static XmlApplicationSettings GetApplicationSettings()
		{
			// Goes through GetApplicationSection on each call; nothing is cached here.
			return GetApplicationSection().Settings;
		}
	}
}
