// Stand-in for RSG.IPromise<PromisedT> (promise library used by the REST client): a promise of a value.
using System;

namespace RSG
{
    public interface IPromise<PromisedT>
    {
        /// <summary>Runs onResolved with the value once resolved; the returned promise resolves after it, or is
        /// rejected with what it throws or with this promise's rejection.</summary>
        IPromise Then(Action<PromisedT> onResolved);
    }
}
