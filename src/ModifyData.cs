/*
 * Collects the modify infos of one modify type for one animal. A new info is merged into a
 * matching entry where possible and appended otherwise. Combine keeps the merged result, while
 * Replace overwrites the matched entry with the new info and can lock its position, so later calls
 * into that position are refused. CheckLock guards both, keyed by position among entries of the
 * same type.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using AnimalEditor.Common;

namespace AnimalEditor.Population
{
    public class ModifyData
    {
        public List<PopulationModifyInfo> ModifyInfoList
        {
            get
            {
                return modifyInfoList;
            }
        }

        public PopulationModifyItemType Type { get; set; }

        public void Combine(PopulationModifyInfo modifyInfo)
        {
            if (modifyInfo == null)
            {
                return;
            }

            if (modifyInfoList.Count == 0)
            {
                modifyInfoList.Add(modifyInfo);
                return;
            }

            // Indices below are positions within this same-type subset, and those are the
            // positions lockIndexList records.
            var infoList = modifyInfoList.FindAll(info => info.Type == modifyInfo.Type);

            if (infoList == null)
            {
                return;
            }

            bool inCombine = false;
            List<PopulationModifyInfo> tempList = null;

            for (int i = 0; i < infoList.Count; i++)
            {
                // Merging is tried on a copy first. A result of exactly one info means the two
                // merge into one, and only then is the stored entry overwritten; any other count
                // counts as no match.
                tempList = infoList[i].Copy().Combine(modifyInfo);

                if (tempList.Count == 1)
                {
                    if (CheckLock(i))
                    {
                        infoList[i].CopyOther(tempList[0]);

                        inCombine = true;
                        break;
                    }
                    else
                    {
                        // A locked match drops the new info altogether instead of appending it.
                        return;
                    }
                }
            }

            if (!inCombine)
            {
                modifyInfoList.Add(modifyInfo);
            }
        }

        public void Replace(PopulationModifyInfo modifyInfo, bool isLock)
        {
            if (modifyInfo == null)
            {
                return;
            }

            if (modifyInfoList.Count == 0)
            {
                if (isLock)
                {
                    // The first entry goes to position 0, so position 0 is the one locked.
                    lockIndexList.Add(0);
                }

                modifyInfoList.Add(modifyInfo);
                return;
            }

            var infoList = modifyInfoList.FindAll(info => info.Type == modifyInfo.Type);

            if (infoList == null)
            {
                return;
            }

            bool inReplace = false;

            for (int i = 0; i < infoList.Count; i++)
            {
                if (infoList[i].Copy().Combine(modifyInfo).Count == 1)
                {
                    if (CheckLock(i))
                    {
                        // Unlike Combine, the stored entry takes the new info's values, not the
                        // merged ones.
                        infoList[i].CopyOther(modifyInfo);
                        if (isLock)
                        {
                            lockIndexList.Add(i);
                            lockIndexList.Distinct();
                        }

                        inReplace = true;
                        break;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            if (!inReplace)
            {
                if (isLock)
                {
                    // The appended info takes position infoList.Count among same-type entries, so
                    // that position is the one locked.
                    lockIndexList.Add(infoList.Count);
                    lockIndexList.Distinct();
                }

                modifyInfoList.Add(modifyInfo);
            }
        }

        /// <summary>
        /// Returns false and logs a warning when the position is locked.
        /// </summary>
        private bool CheckLock(int index)
        {
            foreach (var lockIndex in lockIndexList)
            {
                if (index == lockIndex)
                {
                    Debug.LogWarning("该修改属性已被锁定");
                    return false;
                }
            }

            return true;
        }

        private List<PopulationModifyInfo> modifyInfoList = new List<PopulationModifyInfo>();
        private List<int> lockIndexList = new List<int>();
    }
}
