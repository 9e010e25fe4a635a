using System;
using System.Collections.Generic;

namespace AnimalEditor.Common
{
    /// <summary>
    /// An animal resource: the guid of its template AnimalConfig and the decals it offers.
    /// </summary>
    public class AnimalResourceConfig
    {
        public string                  guid;
        public List<DecalPartResource> decalPartResourceList = new List<DecalPartResource>();

        /// <summary>
        /// Loads the template stored under guid and hands it back with ResourceCfg set to this
        /// config; a failed load hands back null.
        /// </summary>
        public void ToAnimalConfig(IAssetManager assetManager, Action<AnimalConfig, AsyncResult> completeCb)
        {
            assetManager.LoadAsset<AnimalConfig>(guid, (animalCfg, result) => {
                if (result.IsSuccess)
                {
                    animalCfg.ResourceCfg = this;
                    completeCb?.Invoke(animalCfg, result);
                }
                else
                {
                    completeCb?.Invoke(null, result);
                }
            });
        }
    }

    public class DecalPartResource
    {
        public List<DecalResource> decalResourceList = new List<DecalResource>();
    }

    public class DecalResource
    {
        public List<DecalInfo> DecalList = new List<DecalInfo>();
    }
}
