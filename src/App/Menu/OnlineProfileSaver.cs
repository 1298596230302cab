/*
 * Uploads any unsaved profile parts when a menu closes, then runs the caller's continuation.
 * InvokeAfterClose queues one command for each part marked unsaved, adds a NetworkTransferState as
 * a child and holds the continuation in PendingCallback. OnChildClosed marks the uploaded parts as
 * saved unless the transfer is still connecting, then runs the callback. With a default profile or
 * nothing to upload, the continuation runs at once.
 */
using Client;
using Magic.Game.Common.Profile;
using System;
using System.Collections.Generic;

namespace App.Menu
{
	public class OnlineProfileSaver : MenuBarState
	{
		protected Action PendingCallback;

		protected override void InvokeAfterClose(Action onDone, bool updateProfile = true)
		{
			if (updateProfile)
			{
				this.CloseSubState();
			}
			XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
			if (!profile.IsDefaultProfile)
			{
				NetworkTransferState profileUploadState = State.GetState<NetworkTransferState>();
				bool flag = false;
				// Settings and Controls use nullable flags, so only an explicit false queues an
				// upload and null does not.
				if (profile.Settings.OnlineSaved == false)
				{
					profileUploadState.AddCommand(new ProfileDataCommand(Property.APPEARANCE, profile.Settings.ToString()));
					flag = true;
				}
				if (profile.Controls.OnlineSaved == false)
				{
					profileUploadState.AddCommand(new ProfileDataCommand(Property.CONTROLS, profile.Controls.ToString()));
					flag = true;
				}
				if (!profile.Player.OnlineSaved)
				{
					profileUploadState.AddCommand(new PlayerLocationCommand(profile.Player.Location));
					flag = true;
				}
				if (flag)
				{
					this.PendingCallback = onDone;
					profileUploadState.HandlesConnectionEvents = true;
					base.AddChild(profileUploadState);
					return;
				}
			}
			if (onDone != null)
			{
				onDone();
			}
		}

		public override void OnChildClosed(ControlNode child)
		{
			NetworkTransferState profileUploadState = child as NetworkTransferState;
			if (profileUploadState != null)
			{
				PlayerLocationCommand command = profileUploadState.GetCommand<PlayerLocationCommand>();
				if (command != null)
				{
					XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
					if (!profileUploadState.IsConnecting())
					{
						profile.Player.OnlineSaved = true;
					}
				}
				List<ProfileDataCommand> commands = profileUploadState.GetCommands<ProfileDataCommand>();
				if (commands.Count > 0 && !profileUploadState.IsConnecting())
				{
					foreach (ProfileDataCommand current in commands)
					{
						XmlProfile profile2 = State.GetState<ProfileManager>().GetConfig();
						List<string> values = current.GetParameters();
						// The command's first parameter, the property name in lower case,
						// identifies which part was uploaded.
						if (values.Count > 0 && values[0].Equals(Property.APPEARANCE.ToString().ToLower()))
						{
							profile2.Settings.OnlineSaved = new bool?(true);
						}
						else if (values.Count > 0 && values[0].Equals(Property.CONTROLS.ToString().ToLower()))
						{
							profile2.Controls.OnlineSaved = new bool?(true);
						}
					}
				}
				// Cleared before the call, so a callback that starts another upload keeps the new
				// PendingCallback it sets.
				Action pendingCallback = this.PendingCallback;
				this.PendingCallback = null;
				if (pendingCallback != null)
				{
					pendingCallback();
				}
			}
			base.OnChildClosed(child);
		}
	}
}
