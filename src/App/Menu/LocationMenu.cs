/*
 * Shows one flag image per edition location and lets the player choose a location by pressing a
 * flag, writing the choice straight into the player profile. OnEnable2 marks the location as
 * chosen in the user config and loads the profile. When the edition has locations, it builds the
 * layout and the flag list via SetupFlags; otherwise it calls j() without building anything. C()
 * then hit-tests the flags while mouse button 0 is down, and OK calls j().
 */
namespace App.Menu
{
	using System.Collections.Generic;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using UnityEngine;
	using Magic.Game.Common.Profile;
	using AppCore;

	public class LocationMenu : State
	{
		/// <summary>
		/// Pairs a location with its flag image. Image stays null when the layout has no ImageFlag
		/// control for that index.
		/// </summary>
		private struct LocationFlag
		{
			public Magic.Gui.Unity.Controls.Image Image;
			public XmlAppLocation Location;
		}
		public Button ButtonOk;
		public Magic.Gui.Unity.Controls.Canvas CanvasFlags;
		private XmlProfile profile;
		private List<LocationFlag> flags = new List<LocationFlag>();
		public LocationMenu()
		{
		}
		public override void OnDisable2()
		{
			global::Client.MenuBarState.SetMenuBarVisible((State)c(), true);
			base.OnDisable2();
		}
		public override void OnEnable2()
		{
			base.OnEnable2();
			Modal = true;
			global::Client.MenuBarState.SetMenuBarVisible((State)c(), false);
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<global::App.Menus.UserConfigState>().GetConfig();
			// LocationChosen is saved as soon as the menu opens, so
			// MainMenuState.ShowRequiredDialogs will not open this menu again even if no flag is
			// pressed.
			config.LocationChosen = true;
			State.GetState<global::App.Menus.UserConfigState>().Save();
			profile = State.GetState<global::Client.ProfileManager>().GetConfig();
			XmlAppEdition edition = State.GetState<global::App.Services.EditionState>().Edition;
			if(edition.Locations.Length > 0)
			{
				SetLayout(GuiReader.Read(this, "StateGameMenuLocation"));
				ButtonOk.Clicked = OnOkClicked;
				SetupFlags();
				GetLayout().Show();
				foreach(LocationFlag flag in flags)
				{
					// The current location is drawn at full alpha and every other flag at 0.5.
					flag.Image.Tint.a = flag.Location.Id != profile.Player.Location ? 0.5f : 1f;
				}
			}
			else
			{
				j();
			}
		}
		public override void C()
		{
			if(GetLayout() != null && Input.GetMouseButton(0))
			{
				LocationFlag current = flags[0];
				bool hit = false;
				foreach(LocationFlag flag in flags)
				{
					if(flag.Location.Id == profile.Player.Location)
					{
						current = flag;
					}
					if(flag.Image.IsHitTest(Magic.Gui.Unity.Controls.Control.GetMousePosition()))
					{
						hit = true;
						flag.Image.Tint.a = 1f;
						profile.Player.Location = flag.Location.Id;
						profile.Player.OnlineSaved = false;
					}
					else
					{
						flag.Image.Tint.a = 0.5f;
					}
				}
				// Without a hit, the loop above has dimmed every flag, so the current one is
				// restored. For example, with location 2 and a press outside all flags, only flag
				// 2 returns to alpha 1. With several hits, the last flag in list order sets the
				// location.
				if(!hit)
				{
					current.Image.Tint.a = current.Location.Id != profile.Player.Location ? 0.5f : 1f;
				}
			}
			base.C();
		}
		private void SetupFlags()
		{
			foreach(Magic.Gui.Unity.Controls.Image image in CanvasFlags.GetAllControlsByType<Magic.Gui.Unity.Controls.Image>())
			{
				image.aAZ = false;
			}
			flags = new List<LocationFlag>();
			XmlAppLocation[] locations = State.GetState<global::App.Services.EditionState>().Edition.Locations;
			for(int i = 0; i < locations.Length; i = i + 1)
			{
				LocationFlag flag;
				flag = default(LocationFlag);
				flag.Image = CanvasFlags.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag" + i);
				flag.Location = locations[i];
				if(flag.Image != null)
				{
					flag.Image.aAZ = true;
					flag.Image.SetTexture(global::b.TextureLoader.Load(this, "Gui/Textures/Flag" + locations[i].Flag + ".png") as Texture2D);
				}
				// The entry is added even without an image, so flags[i] always belongs to
				// locations[i].
				flags.Add(flag);
			}
		}
		private void OnOkClicked(Button button)
		{
			j();
		}
	}
}
