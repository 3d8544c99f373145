// Stand-in for RSG.Promise<PromisedT> (promise library used by the REST client): a promise of a value, settled
// once; handlers added later run at once.
using System;
using System.Collections.Generic;

namespace RSG
{
    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly List<Action<PromisedT>> _resolveHandlers = new List<Action<PromisedT>>();
        private readonly List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();
        private PromisedT _value;
        private Exception _rejection;

        public PromiseState CurState { get; private set; } = PromiseState.Pending;

        public void Resolve(PromisedT value)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("A promise can only be settled once; it is already " + CurState);
            }
            CurState = PromiseState.Resolved;
            _value = value;
            foreach (var handler in _resolveHandlers.ToArray())
            {
                handler(value);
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

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            Subscribe(
                value =>
                {
                    try
                    {
                        onResolved(value);
                        next.Resolve();
                    }
                    catch (Exception thrown)
                    {
                        next.Reject(thrown);
                    }
                },
                ex => next.Reject(ex));
            return next;
        }

        private void Subscribe(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            switch (CurState)
            {
                case PromiseState.Resolved:
                    onResolved(_value);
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
