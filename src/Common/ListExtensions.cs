/*
 * List helpers; Shuffle reorders any IList in place using UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AnimalEditor.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Fisher-Yates, in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The integer overload of Range excludes its max, so j runs over 0..i, i included.
                int j = Random.Range(0, i + 1);
                var temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
