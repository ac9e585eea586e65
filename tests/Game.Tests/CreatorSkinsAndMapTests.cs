using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The scenario creator, the plane skins, the map's teleport and the paths' route finding.</summary>
    public class CreatorSkinsAndMapTests
    {
        /// <summary>The community's skins folder, where the game looks for it (two folders above StreamingAssets, as it puts it).</summary>
        static string CommunitySkins => Path.Combine(Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, @"..\..\")), "Community", "PlaneSkins");

        [Fact]
        public void CommunitySkinIsLoadedAndAppliedInTheHangar()
        {
            Engine.Clear(true);
            var folder = Path.Combine(CommunitySkins, "Atlantic");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "TextData.txt"), string.Join("\r\n", "SkinName|Atlantic", "Description|Faroese livery", "PlaneName|B737",
                "AirlineName|Atlantic Airways", "AirlinePrefix|RC", "BollardsIndexes|1;2", "Airports|Vagar;Keflavik", ""));
            File.WriteAllBytes(Path.Combine(folder, "Fuselage.png"), new byte[] { 137, 80, 78, 71 });
            Directory.CreateDirectory(Path.Combine(CommunitySkins, "Empty")); // a folder without its TextData is passed over

            // the skin manager of the menu scene: the plane's default livery and the textures a skin may replace
            var skins = Make<SkinManager>("SkinManager");
            Set(skins, "defaultSkinsDatas", new[] { New(typeof(SkinManager.DefaultSkinData), "planeName", "B737", "defaultSkinName", "Default",
                "textures2D", new List<Texture2D> { new Texture2D(2, 2) { name = "Fuselage" } }, "bollardPrefabs", new List<GameObject>()) });
            Set(skins, "planeSkins", new[] { new PlaneSkin { skinName = "Default", planeName = "B737", airlineName = "AirportSim", airlinePrefix = "AS",
                skinType = Enums.PlaneSkinType.Default, textures2D = new List<Texture2D>(), bollardPrefabIndexes = new[] { 1 }, airports = new List<EAirportType>() } });
            skins.gameObject.SetActive(true);
            SkinManager.instance.UpdateSkins(Enums.PlaneSkinType.Player); // as the main menu does when it opens

            var skin = SkinManager.instance.GetPlaneSkin("Atlantic Airways");
            Assert.Equal(2, SkinManager.instance.GetPlaneSkins("B737").Count);
            Assert.Equal(("Atlantic", "RC", Enums.PlaneSkinType.Player), (skin.skinName, skin.airlinePrefix, skin.skinType));
            Assert.Equal(new[] { 1, 2 }, skin.bollardPrefabIndexes);
            Assert.Equal(new[] { EAirportType.Keflavik, EAirportType.Vagar }, skin.airports);
            Assert.Equal("Fuselage", skin.textures2D.Single().name);
            Assert.True(File.Exists(Path.Combine(folder, "Fuselage.air"))); // the texture's compressed copy, read the next time

            // the hangar shows the plane; the player picks the community skin and applies it
            var prefab = Make<PlaneSkinGraphics>("B737");
            Set(Set(prefab, "planeName", "B737"), "renderers", new Renderer[0]);
            Make<MeshRenderer>("Body", prefab.transform).sharedMaterials = new[] { new Material((Shader)null) { name = "Fuselage" }, new Material((Shader)null) { name = "Windows" } };
            prefab.transform.GetChild(0).gameObject.SetActive(true);
            prefab.gameObject.SetActive(true); // an asset, as the build holds it
            Set(Resources.Load<ShowcaseData>("MainMenuData"), "data", new[] { new ShowcaseData.AssetData { vehicleName = "B737", vehicle = prefab.gameObject } });
            var hangarObject = Make("Hangar");
            hangarObject.AddComponent<CanvasGroup>();
            hangarObject.AddComponent<JalroRen.UI.Fade>();
            var hangar = Fill(hangarObject.AddComponent<JalroRen.UI.HangarManager>());
            var skinDropdown = (TMPro.TMP_Dropdown)Get(hangar, "skinSelectionDropdown");
            skinDropdown.onValueChanged.AddListener(hangar.SelectSkin);
            var apply = ((GameObject)Get(hangar, "applyButton")).AddComponent<Button>();
            apply.onClick.AddListener(hangar.Apply);
            hangarObject.SetActive(true);
            Engine.RunFrames(1);
            var graphics = (PlaneSkinGraphics)Get(hangar, "currentGraphics"); // the plane shown
            Assert.Equal("Default", graphics.GetCurrentSkinName());
            Assert.Equal(new[] { "Default", "Atlantic" }, skinDropdown.options.Select(o => o.text));

            skinDropdown.value = 1;
            Assert.True(apply.gameObject.activeSelf); // the choice differs from what is shown
            apply.onClick.Invoke();
            Assert.Equal("Atlantic", graphics.GetCurrentSkinName());
            var materials = graphics.GetComponentInChildren<MeshRenderer>().sharedMaterials;
            Assert.True(materials[0].HasProperty("_BaseColorMap"));
            Assert.False(materials[1].HasProperty("_BaseColorMap"));
            Assert.False(prefab.GetComponentInChildren<MeshRenderer>().sharedMaterial.HasProperty("_BaseColorMap")); // the plane's own copies, not the shared ones

            Directory.Delete(folder, true);
            Directory.Delete(Path.Combine(CommunitySkins, "Empty"));
        }
    }
}
