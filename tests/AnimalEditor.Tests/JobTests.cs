/*
 * Tests the population jobs end to end against the in-memory TestAssets: generating animal configs
 * from weighted feature groups, creating a herd, reapplying features to it, placing and turning it
 * in a formation, saving it to a config, and applying one feature to one config. Asset loads call
 * back before LoadAsset returns, and StartCoroutine runs a routine to its end, so each test reads
 * its callback results right after the call. A test that needs a failing load removes that asset
 * from the dictionary first.
 */
using System.Collections.Generic;
using System.Linq;
using AnimalEditor.Common;
using AnimalEditor.Population;
using Formation;
using UnityEngine;
using Xunit;
using static AnimalEditor.Tests.TestAssets;

namespace AnimalEditor.Tests
{
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so removing an asset in one test
        /// does not affect the others.
        /// </summary>
        private readonly TestAssets _assets = new TestAssets();

        [Fact]
        public void VaryAPopulation()
        {
            // big gives leg a range of 2..3; small gives it a single listed value of 0.25.
            var big = Feature("big", new PopulationAdjustModifyInfo { AdjustName = "leg", MinValue = 2, MaxValue = 3 });
            var small = Feature("small", new PopulationAdjustModifyInfo { AdjustName = "leg", Values = { 0.25f } });
            // Stays null until the callback runs, and the asserts below expect that to happen
            // within the call.
            AsyncResult<AnimalConfig[]> result = null;
            // Four animals over two features weighted 1:1 are shared out as 2 and 2, the same way
            // CollectCount splits 10 over 1,1,1 into 4,3,3.
            new PopulationCreate(_assets).GetAnimalPoplation(_assets.ResourceCfg,
                new[] { Group(FeatureCategoryType.__Survivor__Test__, (big, 1), (small, 1)) }, 4, r => result = r);

            Assert.True(result.IsSuccess);
            // TagList holds the names of the features an animal received; with one group, each
            // config carries exactly one tag.
            Assert.Equal(2, result.Object.Count(cfg => cfg.TagList.SequenceEqual(new[] { "big" })));
            Assert.Equal(2, result.Object.Count(cfg => cfg.TagList.SequenceEqual(new[] { "small" })));
            foreach (var cfg in result.Object)
            {
                Assert.Same(_assets.ResourceCfg, cfg.ResourceCfg);
                // Index 0 is leg, because the template lists leg before neck.
                var leg = cfg.AdjustDataList[0].Rate;
                // A range is drawn with both ends included; a value list with one entry gives
                // exactly that value.
                Assert.True(cfg.TagList[0] == "big" ? leg >= 2 && leg <= 3 : leg == 0.25f);
            }

            // No asset is stored under the guid wolf, so loading the template fails and the job
            // reports the loader's message after its own prefix.
            new PopulationCreate(_assets).GetAnimalPoplation(new AnimalResourceConfig { guid = "wolf" }, new PopulationFeatureInfoGroup[0], 4, r => result = r);
            Assert.False(result.IsSuccess);
            Assert.Equal("批量生成动物模板失败: 资源 wolf 不存在", result.ErrorMsg);
        }

        [Fact]
        public void CreateAHerd()
        {
            // dark picks material option 1 and skin option 1, and sets _Color to blue.
            var dark = Feature("dark", new PopulationMaterialModifyInfo { Values = { 1 } },
                new PopulationMaterialColorModifyInfo { PropertyName = "_Color", Values = { new Color(0, 0, 1, 1) } },
                new PopulationSkinModifyInfo { Values = { 1 } });
            // Info(3) sets up a line formation at x = 0, 1 and 2.
            var info = Info(3, Group(FeatureCategoryType.__Survivor__Test__, (dark, 1)));
            var singles = new List<AsyncResult>();
            var progress = new List<float>();
            PopulationController herd = null;
            AsyncResult all = null;
            // The callbacks, in order, report each animal, report the whole herd, and report
            // progress.
            new PopulationCreate(_assets).Create(_assets.ResourceCfg, info, (animal, r) => singles.Add(r), (ctrl, r) => { herd = ctrl; all = r; }, progress.Add);

            Assert.True(all.IsSuccess);
            Assert.Equal(3, singles.Count(r => r.IsSuccess));
            // Three animals give six progress reports, which must not decrease and must end at 1.
            Assert.Equal(6, progress.Count);
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(1f, progress.Last());
            // The template deer is loaded once, then every animal loads its body and head models
            // for skin option 1.
            Assert.Equal(new[] { "deer" }.Concat(Enumerable.Repeat(new[] { "body1", "head1" }, 3).SelectMany(g => g)), _assets.Loaded);
            for (int i = 0; i < 3; i++)
            {
                var animal = herd.animalList[i];
                // Animal i stands on line position i.
                Assert.Equal(new Vector3(i, 0, 0), animal.transform.position);
                Assert.Equal(new[] { "dark" }, animal.AnimalCfg.TagList);
                var material = Assert.Single(animal.MaterialControllerList).Material;
                Assert.Equal(new Color(0, 0, 1, 1), material.GetColor("_Color"));
                // Option 1 of each material has _Gloss 1 and texture 1. _Color is blue rather than
                // option 1's (1, 1, 1, 1) because the colour info overrides it.
                Assert.Equal(1f, material.GetFloat("_Gloss"));
                Assert.Same(_assets.Textures[1], material.GetTexture("_MainTex"));
            }
        }

        [Fact]
        public void CreateAHerdLeavesOutAnAnimalWhoseSkinFailsToLoad()
        {
            // With head1 gone, only animals set to skin option 1 fail; head0 still loads for the
            // good feature.
            _assets.Assets.Remove("head1");
            var good = Feature("good", new PopulationSkinModifyInfo { Values = { 0 } });
            var bad = Feature("bad", new PopulationSkinModifyInfo { Values = { 1 } });
            // A weight of 2:1 over three animals gives two good animals and one bad one.
            var (herd, result) = _assets.Create(Info(3, Group(FeatureCategoryType.__Survivor__Test__, (good, 2), (bad, 1))));

            // The herd reports the failed load but keeps the two animals that loaded, so one bad
            // skin does not drop the whole herd.
            Assert.False(result.IsSuccess);
            Assert.Equal("资源 head1 不存在", result.ErrorMsg);
            Assert.Equal(2, herd.animalList.Count);
            Assert.All(herd.animalList, animal => Assert.Equal(new[] { "good" }, animal.AnimalCfg.TagList));
        }

        [Fact]
        public void ReapplyFeaturesToAHerd()
        {
            // A herd of two with no feature groups.
            var herd = _assets.Create(Info(2)).controller;
            var before = herd.animalList.Select(animal => animal.AnimalCfg).ToList();
            AsyncResult result = null;

            var tail = Feature("tail", new PopulationAdjustModifyInfo { AdjustName = "tail", Values = { 1 } });
            // The template has no tail adjust, so the whole request is rejected and every animal
            // keeps its same config instance.
            herd.SetPopulationInfo(Info(2, Group(FeatureCategoryType.__Survivor__Test__, (tail, 1))), r => result = r);
            Assert.Equal("存在错误的修改项, 请确保配置文件正确", result.ErrorMsg);
            Assert.Equal(before, herd.animalList.Select(animal => animal.AnimalCfg));

            // Three formation positions against two animals are rejected; a new count needs a
            // fresh Create.
            herd.SetPopulationInfo(Info(3), r => result = r);
            Assert.Equal("族群数量与现有数量不一致, 请调用创建接口! ", result.ErrorMsg);

            var light = Feature("light", new PopulationMaterialModifyInfo { Values = { 1 } }, new PopulationSkinModifyInfo { Values = { 1 } });
            // On success each animal gets a new config instance, and its material controller shows
            // the new option's _Gloss.
            herd.SetPopulationInfo(Info(2, Group(FeatureCategoryType.__Survivor__Test__, (light, 1))), r => result = r);
            Assert.True(result.IsSuccess);
            foreach (var animal in herd.animalList)
            {
                Assert.DoesNotContain(animal.AnimalCfg, before);
                Assert.Contains("light", animal.AnimalCfg.TagList);
                Assert.All(animal.AnimalCfg.SkinPartList, part => Assert.Equal(1, part.CurrentIndex));
                Assert.Equal(1f, animal.MaterialControllerList[0].Material.GetFloat("_Gloss"));
            }
        }

        [Fact]
        public void ArrangeTheHerd()
        {
            var herd = _assets.Create(Info(3)).controller;
            var ring = new CustomFormation { Name = "ring", Positions = { new Vector3(0, 0, 5), new Vector3(5, 0, 0), new Vector3(0, 0, -5) } };
            // The Transform instance stays the same across the calls, so this reference follows
            // the first animal.
            var first = herd.animalList[0].transform;

            // Animals are given the formation positions in list order.
            herd.ReplaceFormation(ring);
            Assert.Equal(ring.Positions, herd.animalList.Select(animal => animal.transform.position));

            // A custom position overrides the formation on every reset until ClearCustomPosition
            // removes it.
            herd.SetCustomPosition(herd.animalList[0], new Vector3(9, 0, 9));
            herd.ResetFormation();
            Assert.Equal(new Vector3(9, 0, 9), first.position);
            herd.ClearCustomPosition();
            herd.ResetFormation();
            Assert.Equal(ring.Positions[0], first.position);

            // SetRotations with no argument must zero x and z; y is not checked.
            first.eulerAngles = new Vector3(10, 20, 30);
            herd.SetRotations();
            Assert.All(herd.animalList, animal => Assert.True(animal.transform.eulerAngles.x == 0 && animal.transform.eulerAngles.z == 0));
            // With an argument, every animal receives exactly those angles.
            herd.SetRotations(new Vector3(1, 2, 3));
            Assert.All(herd.animalList, animal => Assert.Equal(new Vector3(1, 2, 3), animal.transform.localEulerAngles));
        }

        [Fact]
        public void SaveTheHerd()
        {
            var herd = _assets.Create(Info(2)).controller;
            herd.SetRotations(new Vector3(0, 90, 0));

            // The saved config holds the resource's guid, the same resource instance, the animal
            // count, the formation's type name, the custom formation's name, and each animal's
            // config instance, position and angles.
            var data = herd.ToPopulationConfig();
            Assert.Equal("deer", data.AnimationResourceConfigGuid);
            Assert.Same(_assets.ResourceCfg, data.ResourceConfig);
            Assert.Equal(2, data.Count);
            Assert.Equal("CustomFormation", data.Formation);
            Assert.Equal("line", data.CustomFormationName);
            for (int i = 0; i < 2; i++)
            {
                Assert.Same(herd.animalList[i].AnimalCfg, data.Animals[i].AnimalConfig);
                Assert.Equal(new Vector3(i, 0, 0), data.Animals[i].Position);
                Assert.Equal(new Vector3(0, 90, 0), data.Animals[i].EulerAngles);
            }
        }

        [Fact]
        public void ApplyOneFeatureToOneAnimal()
        {
            // Works on a copy so the stored template is left unchanged; the decal info draws its
            // layers from ResourceCfg.
            var animalCfg = _assets.Template.Copy();
            animalCfg.ResourceCfg = _assets.ResourceCfg;
            var feature = Feature("spotted",
                new PopulationMaterialModifyInfo { Values = { 1 } },
                new PopulationAnimationModifyInfo { Values = { "graze" } },
                new PopulationDecalModifyInfo { Values = { "spot" }, MinValue = 2, MaxValue = 2 },
                new PopulationSkinModifyInfo { Values = { 1 } });

            // A MinValue and MaxValue of 2 make exactly two decal layers.
            new AnimalFeatherModifier().Modify(animalCfg, feature);

            Assert.All(animalCfg.SkinPartList, part => Assert.Equal(1, part.CurrentIndex));
            // Only the selected skin option's material index becomes 1; option 0 keeps index 0.
            Assert.All(animalCfg.SkinPartList, part => Assert.Equal(new[] { 0, 1 }, part.Options.Select(skin => skin.MaterialSet[0].Index)));
            Assert.Equal("graze", animalCfg.AnimationConfig.DefaultState);
            Assert.Equal(2, animalCfg.DecalLayers.Length);
            Assert.All(animalCfg.DecalLayers, decal => Assert.Equal("spot", decal.Name));
            // The layers are copies rather than the resource's own DecalInfo instance.
            Assert.DoesNotContain(_assets.ResourceCfg.decalPartResourceList[0].decalResourceList[0].DecalList[0], animalCfg.DecalLayers);
        }
    }
}
