/*
 * Describes a population: features with counts, grouped by category, and a formation that gives
 * the number of animals. PopulationFeatureInfoGroup.CollectCount reads a group's counts as weights
 * and rescales them to a given total, correcting the rounding by at most one unit per entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Formation;

using AnimalEditor.Common;

namespace AnimalEditor.Population
{
    public class PopulationFeatureInfo
    {
        public PopulationFeature Feature;
        /// <summary>
        /// Read as a weight until CollectCount replaces it with an absolute number of animals.
        /// </summary>
        public int Count;
    }

    public class PopulationFeatureInfoGroup : List<PopulationFeatureInfo>
    {
        public FeatureCategoryType Type = FeatureCategoryType.__Survivor__Test__;
        public bool Limited;

        /// <summary>
        /// Rescales in place and throws on a negative total. Negative weights are set to 0 while
        /// summing, and a group whose weights are all 0 throws.
        /// </summary>
        public void CollectCount(int count)
        {
            if (count < 0)
            {
                throw new Exception("矫正数量必须大于0");
            }

            int total = this.Sum(info =>
            {
                info.Count = (info.Count > 0 ? info.Count : 0);
                return info.Count;
            });

            if (total <= 0)
            {
                throw new Exception("特征总数必须大于0");
            }

            int last = count;

            foreach (var popInfo in this)
            {
                // Math.Round rounds halves to even: weights 1,1 over 5 animals give 2.5 each, both
                // round to 2, and last is 1, which goes to the first entry, giving 3,2.
                popInfo.Count = (int)Math.Round((float)popInfo.Count / total * count);

                last -= popInfo.Count;
            }

            if (last > 0)
            {
                // A shortfall is added one unit per entry, starting from the first entry.
                for (int i = 0; i < Count; i++)
                {
                    if (0 < last--)
                    {
                        this[i].Count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else if (last < 0)
            {
                // An overshoot is removed one unit per entry, starting from the last entry; an
                // entry that rounded to zero has nothing to give.
                for (int i = Count - 1; i >= 0; i--)
                {
                    // Weights 1,1,1 over 2 animals give about 0.67 each, which all round to 1.
                    // last is -1, so the last entry drops one, giving 1,1,0.
                    if (this[i].Count == 0)
                    {
                        continue;
                    }

                    if (0 > last++)
                    {
                        this[i].Count--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }

    public class PopulationInfo
    {
        public IList<PopulationFeatureInfoGroup> CategoryInfoGroups;

        public IFormation Formation;

        public int Count
        {
            get
            {
                // Without a formation, the population counts as empty.
                return Formation != null ? Formation.Count : 0;
            }
        }
    }

    public class PopulationCategoryInfo
    {
        public string Name;
        public FeatureCategoryType Type;
    }
}
