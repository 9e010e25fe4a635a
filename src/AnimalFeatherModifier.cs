/*
 * Assigns population features to a batch of animal configs and writes randomized values into them.
 * The list overload rescales each feature group's counts to the number of animals, then deals
 * features out over the list in order, one animal per unit of count. It merges each animal's
 * modify infos per modify type into a dictionary of ModifyData arrays. Once every group is dealt,
 * it applies each animal's merged infos through ApplyModify, skin changes before all others. The
 * single-animal overload applies one feature's infos directly in the same order, and handlers that
 * hit missing data set _hasError, which IsLastModifyError reports.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using AnimalEditor.Common;

namespace AnimalEditor.Population
{
    public class AnimalFeatherModifier
    {
        /// <summary>
        /// Only the list overload of Modify resets this, so after the single-animal overload it
        /// also reflects earlier calls.
        /// </summary>
        private bool _hasError;

        public bool IsLastModifyError
        {
            get
            {
                return _hasError;
            }
        }

        /// <summary>
        /// Throws from CollectCount if a non-empty group has no positive count. An animal that no
        /// feature reaches gets no dictionary entry and keeps its values, except that its
        /// DecalLayers is set to null.
        /// </summary>
        public void Modify(IList<AnimalConfig> animalCfgs, IList<PopulationFeatureInfoGroup> featureInfoGroups)
        {
            // Merged infos from a previous batch must not carry over into this one.
            modifyInfoDict.Clear();
            _hasError = false;
            // Every group deals from index 0 onward, so the order of the list after this call
            // decides which animals receive which features. The caller's list is reordered in
            // place.
            animalCfgs.Shuffle();
            var animalCount = animalCfgs.Count;
            foreach (var animalCfg in animalCfgs)
            {
                // Only a Decal info rebuilds decal layers, so animals that get none end up with no
                // layers instead of keeping old ones.
                animalCfg.DecalLayers = null;
            }

            // Each animal gets one ModifyData slot per enum value, and typeIndex below walks the
            // values in this same order, so slot k always holds infos of the k-th value.
            var types = System.Enum.GetValues(typeof(PopulationModifyItemType));

            foreach (var infoGroup in featureInfoGroups)
            {
                if (infoGroup.Count == 0)
                {
                    continue;
                }

                // Turns the group's weights into absolute counts for this batch, e.g. weights
                // 1,1,1 over 10 animals become 4,3,3.
                infoGroup.CollectCount(animalCount);

                // This restarts at 0 for each group, so every group deals over the same animals
                // and one animal collects features from several groups.
                int animalIndex = 0;
                foreach (var featureInfo in infoGroup)
                {
                    for (int i = 0; i < featureInfo.Count; i++)
                    {
                        // The same animal is visited once per group, so its slot array is created
                        // on the first visit and reused after that.
                        if (!modifyInfoDict.ContainsKey(animalCfgs[animalIndex]))
                        {
                            modifyInfoDict.Add(animalCfgs[animalIndex], new ModifyData[types.Length]);
                        }

                        int typeIndex = 0;
                        foreach (PopulationModifyItemType type in types)
                        {
                            if (type == PopulationModifyItemType.Adjust)
                            {
                                // Adjust infos from Color groups go through Replace with locking.
                                // The first Color feature to set an adjust entry keeps it, and
                                // later Combine or Replace calls that would merge into that entry
                                // are refused.
                                if (infoGroup.Type == FeatureCategoryType.Color)
                                {
                                    if (modifyInfoDict[animalCfgs[animalIndex]][typeIndex] == null)
                                    {
                                        modifyInfoDict[animalCfgs[animalIndex]][typeIndex] = new ModifyData();
                                        modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Type = type;
                                    }

                                    // Find yields null when the feature has no info of this type,
                                    // and the ?. passes that null on to Replace, which ignores it.
                                    modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Replace(featureInfo.Feature.Infos.Find(temp => temp.Type == type)?.Copy(), true);
                                }
                                else
                                {
                                    if (modifyInfoDict[animalCfgs[animalIndex]][typeIndex] == null)
                                    {
                                        modifyInfoDict[animalCfgs[animalIndex]][typeIndex] = new ModifyData();
                                        modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Type = type;
                                    }

                                    // Non-Color groups merge through Combine, which locks nothing,
                                    // so later groups can still merge into these entries.
                                    modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Combine(featureInfo.Feature.Infos.Find(temp => temp.Type == type)?.Copy());
                                }
                            }
                            else
                            {
                                if (modifyInfoDict[animalCfgs[animalIndex]][typeIndex] == null)
                                {
                                    modifyInfoDict[animalCfgs[animalIndex]][typeIndex] = new ModifyData();
                                    modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Type = type;
                                }

                                modifyInfoDict[animalCfgs[animalIndex]][typeIndex].Combine(featureInfo.Feature.Infos.Find(temp => temp.Type == type)?.Copy());
                            }
                            typeIndex++;
                        }

                        // CollectCount makes the counts add up to animalCount, so animalIndex
                        // stays in range for the indexer calls above and the guard holds.
                        if (animalCount > animalIndex)
                        {
                            // Each animal is tagged with the name of every feature it receives.
                            animalCfgs[animalIndex].TagList.Add(featureInfo.Feature.Name);
                            animalIndex++;
                        }
                    }
                }
            }

            // For each animal, skin entries run first because they set each skin part's
            // CurrentIndex. The material, color, texture and float handlers work on skin.Current,
            // so they act on the skin that was just chosen.
            foreach (var info in modifyInfoDict)
            {
                foreach (var data in info.Value)
                {
                    if (data != null && data.Type == PopulationModifyItemType.Skin)
                    {
                        foreach (PopulationModifyInfo modifyInfo in data.ModifyInfoList)
                        {
                            ApplyModify(info.Key, modifyInfo);
                        }
                    }
                }

                foreach (var data in info.Value)
                {
                    if (data != null && data.Type != PopulationModifyItemType.Skin)
                    {
                        foreach (PopulationModifyInfo modifyInfo in data.ModifyInfoList)
                        {
                            ApplyModify(info.Key, modifyInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not reset _hasError or DecalLayers, and applies the feature's infos as they are,
        /// without merging.
        /// </summary>
        public void Modify(AnimalConfig animalCfg, PopulationFeature feature)
        {
            foreach (var modifyInfo in feature.Infos)
            {
                if (modifyInfo.Type == PopulationModifyItemType.Skin)
                {
                    ApplyModify(animalCfg, modifyInfo);
                }
            }

            foreach (var modifyInfo in feature.Infos)
            {
                if (modifyInfo.Type != PopulationModifyItemType.Skin)
                {
                    ApplyModify(animalCfg, modifyInfo);
                }
            }
        }

        /// <summary>
        /// When an info's class doesn't match its Type value, the as casts yield null and the
        /// handler receives null.
        /// </summary>
        private void ApplyModify(AnimalConfig animalCfg, PopulationModifyInfo modifyInfo)
        {
            switch (modifyInfo.Type)
            {
            case PopulationModifyItemType.Adjust:
                ApplyAdjustModify(animalCfg, modifyInfo as PopulationAdjustModifyInfo);
                break;
            case PopulationModifyItemType.Material:
                ApplyMaterialModify(animalCfg, modifyInfo as PopulationMaterialModifyInfo);
                break;
            case PopulationModifyItemType.MaterialColor:
                ApplyMaterialColorModify(animalCfg, modifyInfo as PopulationMaterialColorModifyInfo);
                break;
            case PopulationModifyItemType.MaterialTexture:
                ApplyMaterialTextureModify(animalCfg, modifyInfo as PopulationMaterialTextureModifyInfo);
                break;
            case PopulationModifyItemType.MaterialFloat:
                ApplyMaterialFloatModify(animalCfg, modifyInfo as PopulationMaterialFloatModifyInfo);
                break;
            case PopulationModifyItemType.Animation:
                ApplyAnimationModify(animalCfg, modifyInfo as PopulationAnimationModifyInfo);
                break;

            case PopulationModifyItemType.Skin:
                ApplySkinModify(animalCfg, modifyInfo as PopulationSkinModifyInfo);
                break;

            case PopulationModifyItemType.Decal:
                ApplyDecalModify(animalCfg, modifyInfo as PopulationDecalModifyInfo);
                break;

            default:
                // Unhandled types only log a warning and don't set _hasError.
                Debug.LogWarning(string.Format("修改类型 {0} 未实现", modifyInfo.Type));
                break;
            }
        }

        private void ApplyAdjustModify(AnimalConfig animalCfg, PopulationAdjustModifyInfo info)
        {
            // A missing list only logs a warning. Unlike an unknown adjust name, it doesn't count
            // as an error.
            if (animalCfg.AdjustDataList == null)
            {
                Debug.LogWarning("没有配置可调整参数! ");
                return;
            }

            var index = System.Array.FindIndex(animalCfg.AdjustDataList, (AdjustData ad) => ad.AdjustName == info.AdjustName);

            if (index != -1)
            {
                // Taken by ref so the assignment writes into the array element itself.
                ref var ad = ref animalCfg.AdjustDataList[index];
                // A non-empty value list wins; otherwise the rate is drawn between MinValue and
                // MaxValue.
                ad.Rate = info.Values.Count > 0 ? info.Values[Random.Range(0, info.Values.Count)] :  Random.Range(info.MinValue, info.MaxValue);
            }
            else
            {
                _hasError = true;
                Debug.LogWarning(string.Format("Adjust {0} 不存在", info.AdjustName));
            }
        }

        private void ApplyMaterialModify(AnimalConfig animalCfg, PopulationMaterialModifyInfo info)
        {
            if (info.Values.Count == 0)
            {
                _hasError = true;
                Debug.LogWarning("Material 没有配置选项列表");
                return;
            }
            // Every material in every skin part's current set gets its own draw, so the materials
            // of one animal can differ. Each draw is clamped to the last option: values 3 or 5
            // against 4 options both give index 3.
            foreach (var material in animalCfg.SkinPartList.SelectMany(skin => skin.Current.MaterialSet, (skin, material) => material))
            {
                material.Index = Mathf.Min(info.Values[Random.Range(0, info.Values.Count)], material.Options.Count - 1);
            }
        }

        private void ApplyMaterialColorModify(AnimalConfig animalCfg, PopulationMaterialColorModifyInfo info)
        {
            var materials = from skin in animalCfg.SkinPartList
                            from material in skin.Current.MaterialSet
                            select new
                            {
                                skin,
                                material
                            };

            var colors = from a in materials
                         from colData in a.material.Current.ColorList
                         select colData;

            var specifiedColors = from colData in colors
                                  where colData.Name == info.PropertyName
                                  select colData;

            foreach (var colData in specifiedColors)
            {
                // Each matching color in every material is drawn separately. Without a list, it
                // lerps from MinValue to MaxValue by Random.value, so a draw of 0.25 lands a
                // quarter of the way from MinValue.
                colData.Color = info.Values.Count > 0 ? info.Values[Random.Range(0, info.Values.Count)] : Color.Lerp(info.MinValue, info.MaxValue, Random.value);
            }
        }

        private void ApplyMaterialTextureModify(AnimalConfig animalCfg, PopulationMaterialTextureModifyInfo info)
        {
            var materials = from skin in animalCfg.SkinPartList
                            from material in skin.Current.MaterialSet
                            select new
                            {
                                skin,
                                material
                            };

            var textures = from a in materials
                           from texData in a.material.Current.TextureList
                           select texData;

            var specifiedTextures = from tex in textures
                                    where tex.Name == info.PropertyName
                                    select tex;

            foreach (var texData in specifiedTextures)
            {
                // Only the range branch is clamped to the texture's options: with MinValue 0,
                // MaxValue 5 and three options, a draw of 4 becomes 2. Indices from the list are
                // used as given.
                texData.Index = info.Values.Count > 0 ? info.Values[Random.Range(0, info.Values.Count)]
                                                      : System.Math.Max(0, System.Math.Min(texData.Options.Length - 1, Random.Range(info.MinValue, info.MaxValue + 1)));
            }
        }

        private void ApplyMaterialFloatModify(AnimalConfig animalCfg, PopulationMaterialFloatModifyInfo info)
        {
            var materials = from skin in animalCfg.SkinPartList
                            from material in skin.Current.MaterialSet
                            select new
                            {
                                skin,
                                material
                            };

            var floats = from a in materials
                         from floData in a.material.Current.FloatList
                         select floData;

            var specifiedFloats = from floData in floats
                                  where floData.Name == info.PropertyName
                                  select floData;

            foreach (var floData in specifiedFloats)
            {
                // Values are not clamped beyond the configured list or range.
                floData.Value = info.Values.Count > 0 ? info.Values[Random.Range(0, info.Values.Count)] : Random.Range(info.MinValue, info.MaxValue);
            }
        }

        private void ApplyAnimationModify(AnimalConfig animalCfg, PopulationAnimationModifyInfo info)
        {
            if (info.Values.Count == 0)
            {
                _hasError = true;
                Debug.LogWarning("Animation 没有配置选项列表");
                return;
            }
            // One name is drawn for the whole animal, unlike the per-material draws above.
            var name = info.Values[Random.Range(0, info.Values.Count)];
            animalCfg.AnimationConfig.DefaultState = name;
        }

        private void ApplySkinModify(AnimalConfig animalCfg, PopulationSkinModifyInfo info)
        {
            if (info.Values.Count == 0)
            {
                _hasError = true;
                Debug.LogWarning("Skin 没有配置选项列表");
                return;
            }
            foreach (var skin in animalCfg.SkinPartList)
            {
                // Each skin part draws separately and is clamped to its last option.
                skin.CurrentIndex = Mathf.Min(info.Values[Random.Range(0, info.Values.Count)], skin.Options.Length - 1);
            }
        }

        private void ApplyDecalModify(AnimalConfig animalCfg, PopulationDecalModifyInfo info)
        {
            if (info.Values.Count == 0)
            {
                _hasError = true;
                Debug.LogWarning("Decal 没有配置选项列表");
                return;
            }
            // Random.Range on ints excludes its upper bound, hence the +1: MinValue 1 and MaxValue
            // 3 give 1 to 3 layers.
            var count = Random.Range(info.MinValue, info.MaxValue + 1);

            // A second Decal info for the same animal replaces the layers set by the first.
            animalCfg.DecalLayers = new DecalInfo[count];

            for (int i = 0; i < count; i++)
            {
                var name = info.Values[Random.Range(0, info.Values.Count)];

                // Searches the decals of every part in every decal resource for the drawn name.
                // Several decals can match, and one of them is picked at random below.
                var decalInfoList = (from decal in (from resource in animalCfg.ResourceCfg.decalPartResourceList
                                                    from part in resource.decalResourceList
                                                    select new { resource, part })
                                     from decalInfo in decal.part.DecalList
                                     where decalInfo.Name == name
                                     select decalInfo).ToList();
                if (decalInfoList.Count == 0)
                {
                    // When no decal has the name, the slot for this layer stays null.
                    Debug.LogWarning(string.Format("没有找到名字为{0}的贴花", name));
                }
                else
                {
                    animalCfg.DecalLayers[i] = decalInfoList[Random.Range(0, decalInfoList.Count)].Copy;
                    // Each layer gets its own random transform, so layers built from the same
                    // decal can still differ.
                    animalCfg.DecalLayers[i].transfrom = info.RandomTransform();
                }
            }
        }

        /// <summary>
        /// For each animal, one ModifyData per PopulationModifyItemType value in enum order. It is
        /// filled while dealing and read when applying.
        /// </summary>
        private Dictionary<AnimalConfig, ModifyData[]> modifyInfoDict = new Dictionary<AnimalConfig, ModifyData[]>();
    }
}
