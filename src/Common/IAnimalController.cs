using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimalEditor.Common
{
    /// <summary>
    /// One animal in the scene, wearing the skins and materials of its config.
    /// </summary>
    public interface IAnimalController
    {
        Transform transform { get; }

        AnimalConfig AnimalCfg { get; }

        List<MaterialController> MaterialControllerList { get; }

        void SetAnimalConfig(AnimalConfig animalCfg, Action<AsyncResult> completeCb);

        void ChangeSkin(string skinModelGuid, string partName, Action<AsyncResult> completeCb);

        T GetComponent<T>();
    }
}
