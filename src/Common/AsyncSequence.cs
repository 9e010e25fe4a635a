using System;
using System.Collections.Generic;

namespace AnimalEditor.Common
{
    /// <summary>
    /// Runs its steps one after another, each when the one before has called back. A failed step
    /// does not stop the rest; completeCb is called once at the end with success, or with the first
    /// failure.
    /// </summary>
    public class AsyncSequence
    {
        protected readonly List<Action<Action<AsyncResult>>> _steps = new List<Action<Action<AsyncResult>>>();
        private readonly Action<AsyncResult>                 _completeCb;
        private AsyncResult                                  _firstFailure;

        public AsyncSequence(Action<AsyncResult> completeCb)
        {
            _completeCb = completeCb;
        }

        public void Add(Action<Action<AsyncResult>> step)
        {
            _steps.Add(step);
        }

        public virtual void Do()
        {
            DoStep(0);
        }

        /// <summary>
        /// Keeps the first failure; the last step to call back calls completeCb.
        /// </summary>
        protected void StepDone(AsyncResult result, bool isLast)
        {
            if (_firstFailure == null && !result.IsSuccess)
            {
                _firstFailure = result;
            }

            if (isLast)
            {
                _completeCb?.Invoke(_firstFailure ?? AsyncResult.GetSuccess());
            }
        }

        private void DoStep(int index)
        {
            if (index == _steps.Count)
            {
                StepDone(AsyncResult.GetSuccess(), true);
                return;
            }

            _steps[index](result => {
                StepDone(result, false);
                DoStep(index + 1);
            });
        }
    }

    /// <summary>
    /// Starts all its steps at once; like AsyncSequence, it hears from every step and then calls
    /// completeCb once.
    /// </summary>
    public class AsyncSpawn : AsyncSequence
    {
        public AsyncSpawn(Action<AsyncResult> completeCb) : base(completeCb)
        {
        }

        public override void Do()
        {
            if (_steps.Count == 0)
            {
                StepDone(AsyncResult.GetSuccess(), true);
                return;
            }

            int left = _steps.Count;
            foreach (var step in _steps.ToArray())
            {
                step(result => StepDone(result, --left == 0));
            }
        }
    }
}
