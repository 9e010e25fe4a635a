/*
 * Runs an action one frame later. It starts a coroutine on a single lazily created GameObject that
 * the static Instance shares.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AnimalEditor.Common
{
    /// <summary>
    /// Runs actions a frame later from one shared MonoBehaviour.
    /// </summary>
    public class CoroutineHelper : MonoBehaviour
    {
        private static CoroutineHelper _instance;

        public static CoroutineHelper Instance
        {
            get
            {
                // Unity's == also treats a destroyed component as null, so a new helper is created
                // then.
                if (_instance == null)
                {
                    _instance = new GameObject("CoroutineHelper").AddComponent<CoroutineHelper>();
                }

                return _instance;
            }
        }

        public void Invoke(Action action)
        {
            StartCoroutine(InvokeNextFrame(action));
        }

        private IEnumerator InvokeNextFrame(Action action)
        {
            yield return null;
            action?.Invoke();
        }
    }
}
