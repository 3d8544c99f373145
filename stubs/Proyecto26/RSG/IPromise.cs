// Stand-in for RSG.IPromise (promise library used by the REST client): a promise without a value.
using System;

namespace RSG
{
    public interface IPromise
    {
        /// <summary>Runs onRejected if this promise is rejected; the returned promise resolves after it (or is
        /// rejected with what it throws) and resolves when this one resolves.</summary>
        IPromise Catch(Action<Exception> onRejected);
    }
}
