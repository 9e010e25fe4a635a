/*
 * Keeps a fixed, ordered list of transforms and moves them onto a formation's slots by index when
 * Reset is called. Custom positions are keyed by transform, win over slots and survive Rebuild.
 * Rebuild and ClearCustomPosition move nothing until the next Reset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Formation
{
    /// <summary>
    /// Places transform i on slot i of its formation, or on the custom position set for it.
    /// </summary>
    public class FormationController
    {
        private readonly List<Transform>                _transforms;
        private readonly Dictionary<Transform, Vector3> _customPositions = new Dictionary<Transform, Vector3>();

        public IFormation Formation { get; private set; }

        public FormationController(IFormation formation, IEnumerable<Transform> transforms)
        {
            Formation   = formation;
            // Copied once, so later changes to the passed sequence do not change which transform
            // owns which slot.
            _transforms = transforms.ToList();
        }

        /// <summary>
        /// Transforms past the formation's Count stay where they are.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < _transforms.Count; i++)
            {
                if (_customPositions.TryGetValue(_transforms[i], out var position))
                {
                    _transforms[i].position = position;
                }
                else if (i < Formation.Count)
                {
                    _transforms[i].position = Formation.GetPosition(i);
                }
            }
        }

        public void Rebuild(IFormation formation)
        {
            Formation = formation;
        }

        public void SetCustomPosition(Transform transform, Vector3 position)
        {
            // A transform not in the list is still stored and moved here, but Reset never visits
            // it.
            _customPositions[transform] = position;
            transform.position = position;
        }

        public void ClearCustomPosition()
        {
            _customPositions.Clear();
        }
    }
}
