using System.Collections.Generic;
using UnityEngine;

namespace Formation
{
    /// <summary>
    /// A set of numbered slots.
    /// </summary>
    public interface IFormation
    {
        int Count { get; }

        Vector3 GetPosition(int index);
    }

    /// <summary>
    /// A formation whose slots are listed by hand.
    /// </summary>
    public class CustomFormation : IFormation
    {
        public string        Name;
        public List<Vector3> Positions = new List<Vector3>();

        public int Count
        {
            get
            {
                return Positions.Count;
            }
        }

        public Vector3 GetPosition(int index)
        {
            return Positions[index];
        }
    }
}
