/*
 * Tests the rules beneath the population jobs: how CollectCount shares a herd count over weighted
 * features, how ModifyData and colour infos merge infos for one target, which group wins when a
 * Color group and another group set the same adjust, when AnimalFeatherModifier raises its error
 * flag, and how indexes are clamped to the options that exist. The fixtures come from TestAssets,
 * and each test copies the template so that it is left unchanged.
 */
using System;
using System.Linq;
using AnimalEditor.Common;
using AnimalEditor.Population;
using UnityEngine;
using Xunit;
using static AnimalEditor.Tests.TestAssets;

namespace AnimalEditor.Tests
{
    public class RuleTests
    {
        private readonly TestAssets _assets = new TestAssets();

        /// <summary>
        /// Builds blank features whose Count fields hold the given weights. CollectCount overwrites
        /// each Count with that feature's share, and the shares come back in input order.
        /// </summary>
        private static int[] Collect(int count, params int[] weights)
        {
            var group = Group(FeatureCategoryType.__Survivor__Test__, weights.Select(w => (new PopulationFeature(), w)).ToArray());
            group.CollectCount(count);
            return group.Select(info => info.Count).ToArray();
        }

        [Fact]
        public void CollectCountSharesOutTheCount()
        {
            // 10 over 1,1,1 gives 4,3,3, with the leftover going to the first feature; 5 over
            // 3,3,3,1 gives 2,2,1,0.
            Assert.Equal(new[] { 4, 3, 3 }, Collect(10, 1, 1, 1));
            Assert.Equal(new[] { 2, 2, 1, 0 }, Collect(5, 3, 3, 3, 1));
            // A negative weight gets nothing. A negative count, or no positive weight at all,
            // throws.
            Assert.Equal(new[] { 0, 3 }, Collect(3, -2, 1));
            Assert.Throws<Exception>(() => Collect(-1, 1));
            Assert.Throws<Exception>(() => Collect(3, 0, -1));
        }

        [Fact]
        public void CombineMergesInfosOfOneTargetAndKeepsOthersApart()
        {
            var data = new ModifyData();
            // Infos with the same AdjustName merge: their value lists join without duplicates (0.5
            // is kept once) and the range widens to (min 0, max 2).
            data.Combine(new PopulationAdjustModifyInfo { AdjustName = "leg", MinValue = 0, MaxValue = 1, Values = { 0.5f } });
            data.Combine(new PopulationAdjustModifyInfo { AdjustName = "leg", MinValue = 0.5f, MaxValue = 2, Values = { 0.5f, 0.7f } });
            // A different AdjustName stays a separate entry, giving two in total.
            data.Combine(new PopulationAdjustModifyInfo { AdjustName = "neck" });

            Assert.Equal(2, data.ModifyInfoList.Count);
            var leg = (PopulationAdjustModifyInfo)data.ModifyInfoList[0];
            Assert.Equal(new[] { 0.5f, 0.7f }, leg.Values);
            Assert.Equal((0f, 2f), (leg.MinValue, leg.MaxValue));

            var color = new PopulationMaterialColorModifyInfo { PropertyName = "_Color", MinValue = new Color(0, 0.5f, 0, 1), MaxValue = new Color(0.5f, 0.5f, 1, 1) };
            var other = new PopulationMaterialColorModifyInfo { PropertyName = "_Color", MinValue = new Color(0.2f, 0.1f, 0, 1), MaxValue = new Color(1, 0.2f, 0, 1) };
            // Colour infos for the same property merge into the first instance, channel by
            // channel. For example, the new min g is min(0.5, 0.1) = 0.1 and the new max b is
            // max(1, 0) = 1.
            Assert.Same(color, Assert.Single(color.Combine(other)));
            Assert.Equal((new Color(0, 0.1f, 0, 1), new Color(1, 0.5f, 1, 1)), (color.MinValue, color.MaxValue));
            // A different property name keeps the infos apart, so two infos come back.
            Assert.Equal(2, color.Combine(new PopulationMaterialColorModifyInfo { PropertyName = "_Tint" }).Count);
        }

        [Fact]
        public void AColorGroupsAdjustWinsOverOtherGroups()
        {
            // The Color group's 0.1 must win whichever order the groups are given in.
            var tint = Group(FeatureCategoryType.Color, (Feature("tint", new PopulationAdjustModifyInfo { AdjustName = "leg", Values = { 0.1f } }), 1));
            var tall = Group(FeatureCategoryType.__Survivor__Test__, (Feature("tall", new PopulationAdjustModifyInfo { AdjustName = "leg", Values = { 0.9f } }), 1));

            foreach (var groups in new[] { new[] { tint, tall }, new[] { tall, tint } })
            {
                var animals = new[] { _assets.Template.Copy(), _assets.Template.Copy() };
                new AnimalFeatherModifier().Modify(animals, groups);
                Assert.All(animals, animal => Assert.Equal(0.1f, animal.AdjustDataList[0].Rate));
            }
        }

        [Fact]
        public void TheErrorFlagTellsOfABadInfo()
        {
            var modifier = new AnimalFeatherModifier();
            // Unknown adjust tail, and animation, skin, decal and material infos with empty value
            // lists, each set the flag.
            foreach (var bad in new PopulationModifyInfo[] { new PopulationAdjustModifyInfo { AdjustName = "tail" },
                new PopulationAnimationModifyInfo(), new PopulationSkinModifyInfo(), new PopulationDecalModifyInfo(), new PopulationMaterialModifyInfo() })
            {
                modifier.Modify(new[] { _assets.Template.Copy() }, new[] { Group(FeatureCategoryType.__Survivor__Test__, (Feature("bad", bad), 1)) });
                Assert.True(modifier.IsLastModifyError);
            }

            // The flag reflects only the latest Modify call, so a good run clears it.
            modifier.Modify(new[] { _assets.Template.Copy() }, new[] { Group(FeatureCategoryType.__Survivor__Test__, (Feature("ok", new PopulationAdjustModifyInfo { AdjustName = "leg" }), 1)) });
            Assert.False(modifier.IsLastModifyError);
        }

        [Fact]
        public void IndexesAreCappedAtTheOptions()
        {
            var animalCfg = _assets.Template.Copy();
            // Skin and material index 5 are clamped down to 1, the last of the two options; the
            // texture range -3..-1 is raised to 0.
            new AnimalFeatherModifier().Modify(animalCfg, Feature("wide", new PopulationSkinModifyInfo { Values = { 5 } }, new PopulationMaterialModifyInfo { Values = { 5 } },
                new PopulationMaterialTextureModifyInfo { PropertyName = "_MainTex", MinValue = -3, MaxValue = -1 }));
            Assert.All(animalCfg.SkinPartList, part => Assert.Equal((1, 1, 0), (part.CurrentIndex, part.Current.MaterialSet[0].Index, part.Current.MaterialSet[0].Current.TextureList[0].Index)));

            // A texture range of 5..9 is clamped down to 1.
            new AnimalFeatherModifier().Modify(animalCfg, Feature("high", new PopulationMaterialTextureModifyInfo { PropertyName = "_MainTex", MinValue = 5, MaxValue = 9 }));
            Assert.All(animalCfg.SkinPartList, part => Assert.Equal(1, part.Current.MaterialSet[0].Current.TextureList[0].Index));
        }
    }
}
