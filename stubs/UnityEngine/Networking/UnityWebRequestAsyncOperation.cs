// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity networking): what SendWebRequest
// returns. isDone reads the state of the HTTP call, so a coroutine yielding it (or a host polling it) resumes
// in the first frame after the answer came; `completed` is raised then, on the main thread.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone
        {
            get
            {
                webRequest.Poll();
                return base.isDone;
            }
        }

        public override float progress => isDone ? 1f : 0.5f;

        internal void Finish()
        {
            Complete();
        }
    }
}
