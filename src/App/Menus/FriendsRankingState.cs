/*
 * Fetches the player's social friends through a plugin child and sends them with the current race
 * settings in a ranking request. The ranking that comes back is stored in FriendList.
 * OnChildClosed handles both hops: the plugin callback first, then the network transfer it starts.
 * OnConfirmed or OnFailed ends the flow.
 */
using UnityEngine;
using System.Collections.Generic;

using Audio;
using Client;
using App.Services;

using System.Linq;

namespace App.Menus
{
	public class FriendsRankingState : SocialLoginState
	{
		private static Dictionary<string, int> commandIds;

		public List<VehicleSettingsGroup.ParticipantEntry> FriendList;

		#region SocialLoginState
		/// <summary>
		/// The list is cleared so a previous ranking does not remain while the new request is
		/// pending.
		/// </summary>
		protected override void OnLoginShown()
		{
			this.FriendList = null;
			FbPluginManager fbPluginManager = base.AddChild<FbPluginManager>();
			fbPluginManager.Call("getAppFriends", new string[0]);
		}

		protected override string GetPromptText()
		{
			return Localizer.B("StateRaceFbRanking.Message");
		}

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			FbPluginManager fbPluginManager = child as FbPluginManager;
			if (fbPluginManager != null && fbPluginManager.HasResult())
			{
				NetworkTransferState transferState = State.GetState<NetworkTransferState>();
				// The first callback part names the plugin command that produced the result.
				string text = fbPluginManager.callbackParts[0];
				if (text != null)
				{
					// Built lazily, and shared by all instances. Only "getAppFriends", with id 0,
					// is handled, and other names fall through with no action.
					if (FriendsRankingState.commandIds == null)
					{
						FriendsRankingState.commandIds = new Dictionary<string, int>(1) { { "getAppFriends", 0 } };
					}
					int commandId;
					if (FriendsRankingState.commandIds.TryGetValue(text, out commandId))
					{
						if (commandId != 0)
						{
							return;
						}
						// With a single part there are no friend entries, and the method returns
						// without sending or signalling.
						if (fbPluginManager.callbackParts.Length > 1)
						{
							List<string> list = Enumerable.ToList<string>(fbPluginManager.callbackParts);
							// The command-name slot is reused for the player's own social id, so
							// the list sent is the player followed by the friend parts.
							list[0] = State.GetState<ProfileManager>().GetConfig().Player.SocialId;
							RaceState raceState = State.GetState<RaceState>();
							bool flag = raceState.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
							// Tournament races are ranked by track id. Other races are ranked by
							// laps, weather and game mode.
							transferState.AddCommand((!flag) ? new UpdateFriendRankingRequest(raceState.Laps, (int)raceState.GetWeather(), raceState.GetGameMode(), list) : new UpdateFriendRankingRequest(raceState.GetTrackId(), list));
							base.AddChild(transferState);
						}
						return;
					}
				}
			}
			else
			{
				NetworkTransferState transferState = child as NetworkTransferState;
				if (transferState != null)
				{
					if (!transferState.IsConnecting())
					{
						UpdateFriendRankingRequest commandELEMENT = transferState.GetCommand<UpdateFriendRankingRequest>();
						if (commandELEMENT != null && !commandELEMENT.HasError())
						{
							this.FriendList = commandELEMENT.SecondaryRankings;
							this.OnConfirmed();
							return;
						}
					}
					// Reached when the transfer is still connecting, when the ranking command is
					// missing, or when it reports an error.
					this.OnFailed();
				}
			}
		}
		#endregion
	}
}
