using System;

namespace AnimalEditor.Common
{
    /// <summary>
    /// Loads assets by guid; handed in by the module's caller (the editor).
    /// </summary>
    public interface IAssetManager
    {
        void LoadAsset<T>(string guid, Action<T, AsyncResult> completeCb) where T : class;
    }
}
