/*
 * Serves the tests as an IAssetManager that keeps assets in a dictionary keyed by guid. It records
 * every request and calls back before LoadAsset returns, which makes the population jobs run to
 * completion within the call. The constructor stores one template under the resource's guid: it
 * has leg and neck adjusts at rate 1, the idle default state, and body and head skin parts with
 * two options each, whose model objects are stored under their skin guids. The static helpers
 * build features, groups and line-formation infos, and Create returns a herd and its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnimalEditor.Common;
using AnimalEditor.Population;
using Formation;
using UnityEngine;

namespace AnimalEditor.Tests
{
    /// <summary>
    /// The editor's part in the tests: an in-memory asset manager with one template and its skin
    /// models, and short ways to build features and herds.
    /// </summary>
    public class TestAssets : IAssetManager
    {
        /// <summary>
        /// Tests remove entries from this dictionary to make particular loads fail.
        /// </summary>
        public readonly Dictionary<string, object> Assets = new Dictionary<string, object>();
        /// <summary>
        /// Holds each requested guid in order, failed requests included; CreateAHerd compares this
        /// exact sequence.
        /// </summary>
        public readonly List<string> Loaded = new List<string>();
        public readonly AnimalResourceConfig ResourceCfg = new AnimalResourceConfig { guid = "deer" };
        /// <summary>
        /// Every material option shares this array, and a texture Index of i picks Textures[i].
        /// </summary>
        public readonly Texture[] Textures = { new Texture { name = "tex0" }, new Texture { name = "tex1" } };

        public TestAssets()
        {
            // Rates of 1 make any change by an adjust info visible.
            var template = new AnimalConfig
            {
                AdjustDataList = new[] { new AdjustData { AdjustName = "leg", Rate = 1 }, new AdjustData { AdjustName = "neck", Rate = 1 } },
                AnimationConfig = new AnimationConfig { DefaultState = "idle" }
            };
            foreach (var part in new[] { "body", "head" })
            {
                // A skin guid such as body1 matches the key of its model object below, so loading
                // that option's model succeeds.
                template.SkinPartList.Add(new SkinPartData { Name = part, Options = new[] { Skin(part + "0"), Skin(part + "1") } });
                Assets[part + "0"] = new GameObject(part + "0");
                Assets[part + "1"] = new GameObject(part + "1");
            }

            // Stored under the same guid as ResourceCfg, so a job started from ResourceCfg loads
            // this template.
            Assets["deer"] = template;
            var decals = new DecalResource();
            decals.DecalList.Add(new DecalInfo { Name = "spot" });
            // One decal part with one resource holding spot, which is what a decal info listing
            // spot selects.
            ResourceCfg.decalPartResourceList.Add(new DecalPartResource { decalResourceList = { decals } });
        }

        public AnimalConfig Template
        {
            get
            {
                // Cast from the dictionary, so this throws if deer has been replaced by something
                // that is not an AnimalConfig.
                return (AnimalConfig)Assets["deer"];
            }
        }

        public void LoadAsset<T>(string guid, Action<T, AsyncResult> completeCb) where T : class
        {
            // Recorded before the lookup, so requests that fail are listed too.
            Loaded.Add(guid);
            // Succeeds only when the guid is present and the stored object is a T; otherwise the
            // callback gets null and a message naming the guid.
            if (Assets.TryGetValue(guid, out var asset) && asset is T t)
            {
                completeCb(t, AsyncResult.GetSuccess());
            }
            else
            {
                completeCb(null, AsyncResult.GetFailed($"资源 {guid} 不存在"));
            }
        }

        /// <summary>
        /// One material slot with two options; option i has colour (i, i, i, 1), texture i and float i.
        /// </summary>
        private SkinData Skin(string guid)
        {
            // Each option gets its own colour, texture and float lists, but all options share the
            // Textures array.
            var material = new MaterialData();
            for (int i = 0; i < 2; i++)
            {
                material.Options.Add(new MaterialOptionData
                {
                    ColorList = { new ColorData { Name = "_Color", Color = new Color(i, i, i, 1) } },
                    TextureList = { new TextureData { Name = "_MainTex", Index = i, Options = Textures } },
                    FloatList = { new FloatData { Name = "_Gloss", Value = i } }
                });
            }

            return new SkinData { SkinModelGuid = guid, MaterialSet = { material } };
        }

        public static PopulationFeature Feature(string name, params PopulationModifyInfo[] infos)
        {
            return new PopulationFeature { Name = name, Infos = infos.ToList() };
        }

        public static PopulationFeatureInfoGroup Group(FeatureCategoryType type, params (PopulationFeature feature, int count)[] features)
        {
            var group = new PopulationFeatureInfoGroup { Type = type };
            // Count holds a weight here; CollectCount later replaces it with the feature's share
            // of the herd.
            group.AddRange(features.Select(f => new PopulationFeatureInfo { Feature = f.feature, Count = f.count }));
            return group;
        }

        public static PopulationInfo Info(int count, params PopulationFeatureInfoGroup[] groups)
        {
            // The number of positions in the line sets the herd size; ReapplyFeaturesToAHerd
            // relies on this when Info(3) is rejected for a herd of two.
            var formation = new CustomFormation { Name = "line" };
            formation.Positions.AddRange(Enumerable.Range(0, count).Select(i => new Vector3(i, 0, 0)));
            return new PopulationInfo { CategoryInfoGroups = groups, Formation = formation };
        }

        /// <summary>
        /// Creates a herd through PopulationCreate.Create, which runs through at once here.
        /// </summary>
        public (PopulationController controller, AsyncResult result) Create(PopulationInfo info)
        {
            (PopulationController, AsyncResult) created = default;
            // No single-animal or progress callback is passed, and created stays default if the
            // herd callback never runs.
            new PopulationCreate(this).Create(ResourceCfg, info, null, (ctrl, r) => created = (ctrl, r));
            return created;
        }
    }
}
