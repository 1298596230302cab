/*
 * Fetches achievements for the stored player nickname, but only when AchievementManager says a
 * report is due. It does so by queueing a GetAchievementsRequest on NetworkTransferState and
 * adding that state as a child. When the child closes, a finished and uncancelled request's pair,
 * level and weather entries are stored, and this state closes either way.
 */
using UnityEngine;

using Magic.Game.Common;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using App.Services;
using App.Ipc;

namespace Client
{
	public class LoginRequestState : State
	{
		public LoginRequestState () : base ()
		{

		}

		public override void OnChildClosed (ControlNode nChild)
		{
			base.OnChildClosed (nChild);

			NetworkTransferState loginForm = nChild as NetworkTransferState;
			if (loginForm != null)  {
				// A transfer that is still connecting is not read; the state still closes below.
				if (!loginForm.IsConnecting ()) {
					GetAchievementsRequest cmdLogin = loginForm.GetCommand<GetAchievementsRequest> ();
					if (cmdLogin != null && !cmdLogin.IsCanceled ()) {
						AchievementManager dataLastLogin = GetState<AchievementManager> ();
						dataLastLogin.SetAchievements (
							cmdLogin.PairEntries ,
							cmdLogin.LevelEntries ,
							cmdLogin.WeatherEntries
							);
					}
				}

				Close ();
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2 ();

			AchievementManager dataLastLogin = GetState<AchievementManager> ();
			if (dataLastLogin.ShouldReport ()) {
				string lastNick = GetState<ProfileManager> ().GetConfig ().Player.Nickname;

				GetState<NetworkTransferState> ().AddCommand (new GetAchievementsRequest (lastNick));
				AddChild (GetState<NetworkTransferState> ());
			} else {
				Close ();
			}
		}
	}
}
