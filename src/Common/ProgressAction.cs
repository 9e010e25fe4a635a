using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimalEditor.Common
{
    /// <summary>
    /// Joins the progress of weighted parts into one progress 0..1 for progressCb.
    /// </summary>
    public class ProgressAction
    {
        private readonly Action<float> _progressCb;
        private readonly string        _name;
        private readonly List<int>     _weights    = new List<int>();
        private readonly List<float>   _progresses = new List<float>();

        public ProgressAction(Action<float> progressCb, string name)
        {
            _progressCb = progressCb;
            _name       = name;
        }

        /// <summary>
        /// Adds a part of that weight; the returned action reports the part's own progress 0..1.
        /// </summary>
        public Action<float> GetProgressAction(int weight)
        {
            int index = _weights.Count;
            _weights.Add(weight);
            _progresses.Add(0f);

            return progress => {
                _progresses[index] = progress;

                float done  = 0f;
                int   total = 0;
                for (int i = 0; i < _weights.Count; i++)
                {
                    done  += _weights[i] * _progresses[i];
                    total += _weights[i];
                }

                Debug.Log($"{_name}: {done / total:P0}");
                _progressCb?.Invoke(done / total);
            };
        }
    }
}
