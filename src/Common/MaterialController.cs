using System.Collections.Generic;
using UnityEngine;

namespace AnimalEditor.Common
{
    /// <summary>
    /// One material slot: picks one of its options and sets that option's values on its Material.
    /// </summary>
    public class MaterialController
    {
        private readonly List<MaterialOptionData> _options;
        private int                               _index;

        public Material Material { get; } = new Material(Shader.Find("Standard"));

        public MaterialController(List<MaterialOptionData> options)
        {
            _options = options;
        }

        /// <summary>
        /// An index past the options is capped at the last one.
        /// </summary>
        public void ChangeMaterial(int index)
        {
            _index = Mathf.Min(index, _options.Count - 1);
        }

        public void Apply()
        {
            var option = _options[_index];
            foreach (var colData in option.ColorList)
            {
                Material.SetColor(colData.Name, colData.Color);
            }

            foreach (var floData in option.FloatList)
            {
                Material.SetFloat(floData.Name, floData.Value);
            }

            foreach (var texData in option.TextureList)
            {
                Material.SetTexture(texData.Name, texData.Options[texData.Index]);
            }
        }
    }
}
