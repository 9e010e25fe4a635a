/*
 * Plain data for an animal's look, nested in levels. A config holds skin parts, and each part
 * picks one skin option by CurrentIndex. Each skin holds material slots, and each slot picks one
 * option by Index. Each option lists named colour, texture and float values. Copy goes down level
 * by level, so each level copies the one below it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AnimalEditor.Common
{
    /// <summary>
    /// One animal's look: its skin parts with their material options, adjusts, animation, decal
    /// layers and the names of the features it got.
    /// </summary>
    public class AnimalConfig
    {
        public AnimalResourceConfig ResourceCfg;
        public List<SkinPartData>   SkinPartList    = new List<SkinPartData>();
        /// <summary>
        /// May be null; Copy then keeps it null.
        /// </summary>
        public AdjustData[]         AdjustDataList;
        public AnimationConfig      AnimationConfig = new AnimationConfig();
        /// <summary>
        /// May be null, and so may its entries; Copy keeps both.
        /// </summary>
        public DecalInfo[]          DecalLayers;
        public List<string>         TagList         = new List<string>();

        /// <summary>
        /// A deep copy of all the config owns; ResourceCfg and Texture assets stay shared.
        /// </summary>
        public AnimalConfig Copy()
        {
            return new AnimalConfig
            {
                ResourceCfg     = ResourceCfg,
                SkinPartList    = SkinPartList.Select(skin => skin.Copy()).ToList(),
                AdjustDataList  = (AdjustData[])AdjustDataList?.Clone(),
                AnimationConfig = new AnimationConfig { DefaultState = AnimationConfig.DefaultState },
                DecalLayers     = DecalLayers?.Select(decal => decal?.Copy).ToArray(),
                TagList         = new List<string>(TagList)
            };
        }
    }

    public class SkinPartData
    {
        public string     Name;
        /// <summary>
        /// Not checked against Options; Current throws when it falls outside.
        /// </summary>
        public int        CurrentIndex;
        public SkinData[] Options;

        public SkinData Current
        {
            get
            {
                return Options[CurrentIndex];
            }
        }

        public SkinPartData Copy()
        {
            // Needs Options to be non-null, since Select is called on it.
            return new SkinPartData { Name = Name, CurrentIndex = CurrentIndex, Options = Options.Select(skin => skin.Copy()).ToArray() };
        }
    }

    public class SkinData
    {
        public string             SkinModelGuid;
        public List<MaterialData> MaterialSet = new List<MaterialData>();

        public SkinData Copy()
        {
            return new SkinData { SkinModelGuid = SkinModelGuid, MaterialSet = MaterialSet.Select(material => material.Copy()).ToList() };
        }
    }

    /// <summary>
    /// A material slot and the option it uses.
    /// </summary>
    public class MaterialData
    {
        /// <summary>
        /// Unlike MaterialController.ChangeMaterial, which caps its index, Current throws for an
        /// index past Options.
        /// </summary>
        public int                      Index;
        public List<MaterialOptionData> Options = new List<MaterialOptionData>();

        public MaterialOptionData Current
        {
            get
            {
                return Options[Index];
            }
        }

        public MaterialData Copy()
        {
            return new MaterialData { Index = Index, Options = Options.Select(option => option.Copy()).ToList() };
        }
    }

    public class MaterialOptionData
    {
        public List<ColorData>   ColorList   = new List<ColorData>();
        public List<TextureData> TextureList = new List<TextureData>();
        public List<FloatData>   FloatList   = new List<FloatData>();

        public MaterialOptionData Copy()
        {
            return new MaterialOptionData
            {
                ColorList   = ColorList.Select(colData => new ColorData { Name = colData.Name, Color = colData.Color }).ToList(),
                TextureList = TextureList.Select(texData => new TextureData { Name = texData.Name, Index = texData.Index, Options = texData.Options }).ToList(),
                FloatList   = FloatList.Select(floData => new FloatData { Name = floData.Name, Value = floData.Value }).ToList()
            };
        }
    }

    public class ColorData
    {
        public string Name;
        public Color  Color;
    }

    /// <summary>
    /// A texture property and the option it uses.
    /// </summary>
    public class TextureData
    {
        public string    Name;
        public int       Index;
        /// <summary>
        /// Index picks the texture; in the herd example, Index 1 over ["plain", "spotted"] gives
        /// "spotted".
        /// </summary>
        public Texture[] Options;
    }

    public class FloatData
    {
        public string Name;
        public float  Value;
    }

    public struct AdjustData
    {
        public string AdjustName;
        public float  Rate;
    }

    public class AnimationConfig
    {
        public string DefaultState;
    }

    public class DecalInfo
    {
        public string         Name;
        /// <summary>
        /// DecalTransform is a struct, so the Copy property copies position and rotation by value.
        /// </summary>
        public DecalTransform transfrom;

        /// <summary>
        /// A property that builds a new DecalInfo on every read.
        /// </summary>
        public DecalInfo Copy
        {
            get
            {
                return new DecalInfo { Name = Name, transfrom = transfrom };
            }
        }
    }

    public struct DecalTransform
    {
        public Vector3 Position;
        public float   Rotation;
    }
}
