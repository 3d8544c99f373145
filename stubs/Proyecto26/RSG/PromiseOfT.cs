// Stand-in for RSG.Promise<PromisedT> (promise library used by the REST client): a promise of a value, settled
// once; handlers added later run at once. The settling is kept by a Promise without a value.
using System;

namespace RSG
{
    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly Promise _settled = new Promise();
        private PromisedT _value;

        public void Resolve(PromisedT value)
        {
            _value = value;
            _settled.Resolve();
        }

        public void Reject(Exception ex)
        {
            _settled.Reject(ex);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            _settled.Subscribe(
                () =>
                {
                    try
                    {
                        onResolved(_value);
                        next.Resolve();
                    }
                    catch (Exception thrown)
                    {
                        next.Reject(thrown);
                    }
                },
                next.Reject);
            return next;
        }
    }
}
