/*
 * Holds fields only, with no checks: nothing here ties Count to the length of Animals, or the
 * formation names to any formation.
 */
using System.Collections.Generic;

using UnityEngine;

using AnimalEditor.Common;

namespace AnimalEditor.Population
{
    /// <summary>
    /// A saved herd: its resource config, formation and each animal's config and pose.
    /// </summary>
    public class PopulationData
    {
        public string                     AnimationResourceConfigGuid;
        public AnimalResourceConfig       ResourceConfig;
        public int                        Count;
        public string                     Formation;
        public string                     CustomFormationName;
        public List<PopulationAnimalInfo> Animals = new List<PopulationAnimalInfo>();
    }

    public class PopulationAnimalInfo
    {
        public AnimalConfig AnimalConfig;
        /// <summary>
        /// Position and EulerAngles are copied when assigned, since Vector3 is a struct.
        /// </summary>
        public Vector3      Position;
        public Vector3      EulerAngles;
    }
}
