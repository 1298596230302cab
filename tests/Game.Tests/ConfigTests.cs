/*
 * Checks the config layer: the device-quality section read from the shipped data and one built by
 * hand, a replacement renderer swapping only the texture it shows, and a ConfigStore merging
 * section defaults into a user's copy of the file. Tests that change shared settings (the
 * replacement manager's groups, the data path) set them at their start, and the replacement test
 * puts the shipped groups back at its end.
 */
using System.IO;
using App.Menus;
using App.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ConfigTests
	{
		// a store of a config section, kept in the user's folder with the section's defaults merged in
		public class HardwareStore : ConfigStore<XmlAppSectionDeviceHardware>
		{
		}

		[Fact]
		public void ConfigAppReadsTheDeviceQualitySection()
		{
			ConfigApp.Load();
			XmlAppSectionDeviceQuality section = ConfigApp.Get<XmlAppSectionDeviceQuality>();
			// With the shipped data these arguments must give level 2 with UseLowMaterial 0, and
			// the device name "gt-i9000" must give level 1.
			XmlGameQuality bySpecs = section.GetQualityBySpecs("any", 2000, 800, 480) as XmlGameQuality;
			Assert.NotNull(bySpecs);
			Assert.Equal(2, bySpecs.Level);
			Assert.Equal(0, bySpecs.UseLowMaterial);
			Assert.Equal(1, section.GetQualityByDevice("gt-i9000").Level);
		}

		// an edition's replacement group with two textures: a renderer showing the first gets the first's new texture
		[Fact]
		public void ReplacementRendererReplacesOnlyTheTextureItShows()
		{
			AssetReplacementManager manager = State.GetState<AssetReplacementManager>();
			// The shipped groups are kept here and put back once the assertions have passed.
			XmlAppSectionReplacements shipped = manager.Replacements;
			manager.Replacements = new XmlAppSectionReplacements { Groups = new[] { new XmlAppReplacementGroup { Edition = "Winter", Textures = new[] {
				new XmlAppReplacementTexture { Id = "Snow", NewId = "Textures/SnowWinter.png" },
				new XmlAppReplacementTexture { Id = "Sky", NewId = "Textures/SkyWinter.png" } } } } };
			GameObject board = new GameObject("Board");
			Texture2D snow = new Texture2D(4, 4) { name = "Snow" };
			board.AddComponent<MeshRenderer>().material.mainTexture = snow;
			board.AddComponent<ReplacementRenderer>().ApplyEdition("Winter");
			// The renderer must now show a different texture object that still carries the name
			// "Snow", so the Sky entry of the same group was not applied.
			Assert.NotSame(snow, board.renderer.material.mainTexture);
			Assert.Equal("Snow", board.renderer.material.mainTexture.name);
			UnityEngine.Object.Destroy(board);
			manager.Replacements = shipped;
		}

		[Fact]
		public void DeviceQualityTakesTheBestSpecTheCpuFrequencyPasses()
		{
			// Traced: a CPU frequency of 2000 reaches both CpuFreq 1 and 1500, and the higher spec
			// gives level 2; 1000 reaches only CpuFreq 1, giving level 1.
			XmlAppSectionDeviceQuality section = new XmlAppSectionDeviceQuality {
				Specs = new[] {
					new XmlAppQualityBySpecs { CpuFreq = 1, Quality = new XmlAppQuality { Level = 1 } },
					new XmlAppQualityBySpecs { CpuFreq = 1500, Quality = new XmlAppQuality { Level = 2 } },
				}
			};
			Assert.Equal(2, section.GetQualityBySpecs("any", 2000, 800, 480).Level);
			Assert.Equal(1, section.GetQualityBySpecs("any", 1000, 800, 480).Level);
		}

		[Fact]
		public void ConfigStoreMergesTheDefaultsIntoTheUsersFile()
		{
			ConfigApp.Load();
			// A fresh data folder, into which the shipped copy of the section is placed as the
			// user's file.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ConfigTests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Application.persistentDataPath);
			string file = Path.Combine(Application.persistentDataPath, "AppSectionDeviceHardware.xml");
			File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Data", "AppSectionDeviceHardware.xml"), file);

			HardwareStore store = State.GetState<HardwareStore>();
			// Adding the store to the node tree comes before GetConfig; the user's file must then
			// hold the GT-I9000 entry and Desktop PC must be found by name.
			ControlNode.GetNode().AddChild(store);
			XmlAppSectionDeviceHardware config = store.GetConfig();

			Assert.Equal("Desktop PC", config.GetDevice("Desktop PC").Model);
			Assert.Contains("GT-I9000", File.ReadAllText(file));
			ControlNode.GetNode().RemoveChild(store);
		}
	}
}
