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
			// Reads at most once until RequestVersionHistory is called; a null result is kept, not
			// retried.
			if (!versionRead) {
				versionRead = true;
				version = VersionFile.ReadVersion();
			}
			return version;
		}

		// the installed version is known
		public bool HasVersion()
		{
			return Version() != null;
		}

		// the installed main bundle version
		public int GetMainBundleVersion()
		{
			// 0 when the version is unknown, as is always the case in the editor.
			return HasVersion() ? version.MainBundleVersion : 0;
		}

		// the check has answered
		public bool IsCheckDone()
		{
			return true;
		}

		// the installed version is known, so the launcher's check stands
		public bool HasVersionHistory()
		{
			return HasVersion();
		}

		public SetOnlineModeResult SetOnlineMode()
		{
			// Answers from the launcher's flag alone; RESTART_REQUIRED never comes from this
			// check.
			return GetState<EditionState>().UpdateRequired ? SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED : SetOnlineModeResult.SUCCESS;
		}

		// asks for the version history: the installed version is read again
		public void RequestVersionHistory()
		{
			versionRead = false;
		}
	}
}
