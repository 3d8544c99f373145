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
        private Exception _rejection;

        public PromiseState CurState { get; private set; } = PromiseState.Pending;

        public void Resolve()
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("A promise can only be settled once; it is already " + CurState);
            }
            CurState = PromiseState.Resolved;
            foreach (var handler in _resolveHandlers.ToArray())
            {
                handler();
            }
            Clear();
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("A promise can only be settled once; it is already " + CurState);
            }
            CurState = PromiseState.Rejected;
            _rejection = ex;
            foreach (var handler in _rejectHandlers.ToArray())
            {
                handler(ex);
            }
            Clear();
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(
                () => next.Resolve(),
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

        private void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            switch (CurState)
            {
                case PromiseState.Resolved:
                    onResolved();
                    break;
                case PromiseState.Rejected:
                    onRejected(_rejection);
                    break;
                default:
                    _resolveHandlers.Add(onResolved);
                    _rejectHandlers.Add(onRejected);
                    break;
            }
        }

        private void Clear()
        {
            _resolveHandlers.Clear();
            _rejectHandlers.Clear();
        }
    }
}
