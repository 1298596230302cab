using App.Services;

namespace App.Ipc
{
	// The version check before going online: the installed main bundle version (the build info) and whether the
	// launcher found a newer one (launch parameter "versionhash", EditionState.SetUpdateRequired(true)). The check is
	// local and answers at once.
	public class UpdateManager : State
	{
		public enum SetOnlineModeResult
		{
			SUCCESS,
			MAINBUNDLEUPDATE_REQUIRED,
			RESTART_REQUIRED
		}

		private XmlBuildInfo version;
		private bool versionRead;

		private XmlBuildInfo Version()
		{
			if (!versionRead) {
				versionRead = true;
				version = VersionFile.ReadVersion();
			}
			return version;
		}

		// the installed version is known
		public bool J()
		{
			return Version() != null;
		}

		// the installed main bundle version
		public int b()
		{
			return J() ? version.MainBundleVersion : 0;
		}

		// the check has answered
		public bool H()
		{
			return true;
		}

		// the installed version is known, so the launcher's check stands
		public bool g()
		{
			return J();
		}

		public SetOnlineModeResult I()
		{
			return GetState<EditionState>().UpdateRequired ? SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED : SetOnlineModeResult.SUCCESS;
		}

		// asks for the version history: the installed version is read again
		public void h()
		{
			versionRead = false;
		}
	}
}
