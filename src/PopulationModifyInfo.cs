using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using AnimalEditor.Common;

namespace AnimalEditor.Population
{
    public enum PopulationModifyItemType
    {
        Adjust,
        Material,
        MaterialColor,
        MaterialTexture,
        MaterialFloat,
        Animation,
        Skin,
        Decal,
    }

    public enum FeatureCategoryType
    {
        __Survivor__Test__,
        Color,
    }

    /// <summary>
    /// A named set of modifications that an animal may get.
    /// </summary>
    public class PopulationFeature
    {
        public string                     Name;
        public List<PopulationModifyInfo> Infos = new List<PopulationModifyInfo>();
    }

    /// <summary>
    /// One modification of one target of an animal config: a list of values to draw from and,
    /// for some types, a range.
    /// </summary>
    public abstract class PopulationModifyInfo
    {
        public abstract PopulationModifyItemType Type { get; }

        public abstract PopulationModifyInfo Copy();

        /// <summary>
        /// Takes all of other's fields, with its own copy of the values.
        /// </summary>
        public abstract void CopyOther(PopulationModifyInfo other);

        /// <summary>
        /// With other of the same Type and target, this takes in other's values and range and the
        /// list is [this]; else it is [this, other].
        /// </summary>
        public abstract List<PopulationModifyInfo> Combine(PopulationModifyInfo other);
    }

    public abstract class PopulationModifyInfo<T> : PopulationModifyInfo
    {
        public List<T> Values = new List<T>();

        /// <summary>
        /// The name that this info modifies; one per Type where there is no name.
        /// </summary>
        protected virtual string Target
        {
            get
            {
                return null;
            }
        }

        public override PopulationModifyInfo Copy()
        {
            var copy = (PopulationModifyInfo<T>)MemberwiseClone();
            copy.Values = new List<T>(Values);
            return copy;
        }

        public override void CopyOther(PopulationModifyInfo other)
        {
            foreach (var field in GetType().GetFields())
            {
                field.SetValue(this, field.GetValue(other));
            }

            Values = new List<T>(Values);
        }

        public override List<PopulationModifyInfo> Combine(PopulationModifyInfo other)
        {
            var same = other as PopulationModifyInfo<T>;
            if (same == null || same.Type != Type || same.Target != Target)
            {
                return new List<PopulationModifyInfo> { this, other };
            }

            Values.AddRange(same.Values.Except(Values).ToList());
            Widen(other);
            return new List<PopulationModifyInfo> { this };
        }

        /// <summary>
        /// Widens MinValue/MaxValue to cover other's, for the types that have a range.
        /// </summary>
        protected virtual void Widen(PopulationModifyInfo other)
        {
        }
    }

    /// <summary>
    /// An info with a range, which Combine widens to cover the other's.
    /// </summary>
    public abstract class PopulationRangeModifyInfo<T, TRange> : PopulationModifyInfo<T>
    {
        public TRange MinValue;
        public TRange MaxValue;

        protected override void Widen(PopulationModifyInfo other)
        {
            var range = (PopulationRangeModifyInfo<T, TRange>)other;
            MinValue = Pick(MinValue, range.MinValue, -1);
            MaxValue = Pick(MaxValue, range.MaxValue, 1);
        }

        protected virtual TRange Pick(TRange a, TRange b, int sign)
        {
            return Bound(a, b, sign);
        }

        /// <summary>
        /// The lower of a and b for a sign of -1, the higher for 1.
        /// </summary>
        protected static TValue Bound<TValue>(TValue a, TValue b, int sign)
        {
            return Comparer<TValue>.Default.Compare(a, b) * sign >= 0 ? a : b;
        }
    }

    public class PopulationAdjustModifyInfo : PopulationRangeModifyInfo<float, float>
    {
        public string AdjustName;

        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.Adjust; } }

        protected override string Target { get { return AdjustName; } }
    }

    public class PopulationMaterialModifyInfo : PopulationModifyInfo<int>
    {
        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.Material; } }
    }

    public class PopulationMaterialColorModifyInfo : PopulationRangeModifyInfo<Color, Color>
    {
        public string PropertyName;

        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.MaterialColor; } }

        protected override string Target { get { return PropertyName; } }

        /// <summary>
        /// Colours widen per channel.
        /// </summary>
        protected override Color Pick(Color a, Color b, int sign)
        {
            return new Color(Bound(a.r, b.r, sign), Bound(a.g, b.g, sign), Bound(a.b, b.b, sign), Bound(a.a, b.a, sign));
        }
    }

    public class PopulationMaterialTextureModifyInfo : PopulationRangeModifyInfo<int, int>
    {
        public string PropertyName;

        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.MaterialTexture; } }

        protected override string Target { get { return PropertyName; } }
    }

    public class PopulationMaterialFloatModifyInfo : PopulationRangeModifyInfo<float, float>
    {
        public string PropertyName;

        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.MaterialFloat; } }

        protected override string Target { get { return PropertyName; } }
    }

    public class PopulationAnimationModifyInfo : PopulationModifyInfo<string>
    {
        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.Animation; } }
    }

    public class PopulationSkinModifyInfo : PopulationModifyInfo<int>
    {
        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.Skin; } }
    }

    /// <summary>
    /// Values are decal names; MinValue and MaxValue bound the number of decal layers.
    /// </summary>
    public class PopulationDecalModifyInfo : PopulationRangeModifyInfo<string, int>
    {
        public override PopulationModifyItemType Type { get { return PopulationModifyItemType.Decal; } }

        /// <summary>
        /// A random place on the surface (x, y in 0..1) and a random rotation in degrees.
        /// </summary>
        public DecalTransform RandomTransform()
        {
            return new DecalTransform
            {
                Position = new Vector3(Random.value, Random.value, 0),
                Rotation = Random.Range(0f, 360f)
            };
        }
    }
}
