using System;
using System.Collections.Generic;
using System.Linq;
using AnimalEditor.Common;
using UnityEngine;

namespace AnimalEditor.Avatar
{
    /// <summary>
    /// An animal in the scene: wears one skin model per skin part of its config and drives the
    /// material slots of the part it changed last.
    /// </summary>
    public class AnimalAvatar : MonoBehaviour, IAnimalController
    {
        private IAssetManager                          _assetManager;
        private readonly Dictionary<string, GameObject> _skinModels = new Dictionary<string, GameObject>();

        public AnimalConfig AnimalCfg { get; private set; }

        public List<MaterialController> MaterialControllerList { get; private set; } = new List<MaterialController>();

        /// <summary>
        /// Sets the config, then puts on each skin part in turn with its picked materials; each
        /// finished part reports through its own part of progress.
        /// </summary>
        public static void Create(AnimalConfig animalCfg,
            IAssetManager assetManager,
            Action<IAnimalController, AsyncResult> completeCb,
            ProgressAction progress)
        {
            var avatar = new GameObject("AnimalAvatar").AddComponent<AnimalAvatar>();
            avatar._assetManager = assetManager;

            var asyncSequence = new AsyncSequence(result => completeCb?.Invoke(avatar, result));
            asyncSequence.Add(cb => avatar.SetAnimalConfig(animalCfg, cb));
            foreach (var skinPart in animalCfg.SkinPartList)
            {
                var partProgress = progress.GetProgressAction(1);
                asyncSequence.Add(cb => {
                    avatar.ChangeSkin(skinPart.Current.SkinModelGuid, skinPart.Name, result => {
                        if (result.IsSuccess)
                        {
                            for (int materialIndex = 0; materialIndex < avatar.MaterialControllerList.Count; materialIndex++)
                            {
                                avatar.MaterialControllerList[materialIndex].ChangeMaterial(skinPart.Current.MaterialSet[materialIndex].Index);
                                avatar.MaterialControllerList[materialIndex].Apply();
                            }
                        }

                        partProgress(1);
                        cb(result);
                    });
                });
            }

            asyncSequence.Do();
        }

        public void SetAnimalConfig(AnimalConfig animalCfg, Action<AsyncResult> completeCb)
        {
            AnimalCfg = animalCfg;
            completeCb?.Invoke(AsyncResult.GetSuccess());
        }

        /// <summary>
        /// On a successful load the part wears the model and the material controllers become those
        /// of the part's current skin.
        /// </summary>
        public void ChangeSkin(string skinModelGuid, string partName, Action<AsyncResult> completeCb)
        {
            _assetManager.LoadAsset<GameObject>(skinModelGuid, (model, result) => {
                if (result.IsSuccess)
                {
                    _skinModels[partName] = model;
                    var skinPart = AnimalCfg.SkinPartList.Find(part => part.Name == partName);
                    MaterialControllerList = skinPart.Current.MaterialSet.Select(material => new MaterialController(material.Options)).ToList();
                }
                else
                {
                    Debug.LogWarning($"皮肤模型 {skinModelGuid} 加载失败: {result.ErrorMsg}");
                }

                completeCb?.Invoke(result);
            });
        }
    }
}
