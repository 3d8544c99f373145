// Stand-in for RSG.Promise (promise library used by the REST client): a promise without a value, settled once;
// handlers added later run at once.
using System;
using System.Collections.Generic;

namespace RSG
{
    public class Promise : IPromise
    {
        private readonly List<Action> _resolveHandlers = new List<Action>();
        private readonly List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();
        private bool _settled;
        private Exception _rejection;

        public void Resolve()
        {
            _settled = true;
            foreach (var handler in _resolveHandlers)
            {
                handler();
            }
        }

        public void Reject(Exception ex)
        {
            _settled = true;
            _rejection = ex;
            foreach (var handler in _rejectHandlers)
            {
                handler(ex);
            }
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(
                next.Resolve,
                ex =>
                {
                    try
                    {
                        onRejected(ex);
                        next.Resolve();
                    }
                    catch (Exception thrown)
                    {
                        next.Reject(thrown);
                    }
                });
            return next;
        }

        /// <summary>Runs onResolved or onRejected when this promise settles, or at once if it has.</summary>
        internal void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            if (!_settled)
            {
                _resolveHandlers.Add(onResolved);
                _rejectHandlers.Add(onRejected);
            }
            else if (_rejection == null)
            {
                onResolved();
            }
            else
            {
                onRejected(_rejection);
            }
        }
    }
}
