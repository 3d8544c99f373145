// Stand-in for RSG.PromiseState (promise library used by the REST client): where a promise stands.
namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }
}
