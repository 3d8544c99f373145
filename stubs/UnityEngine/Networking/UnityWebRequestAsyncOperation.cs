// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity networking): what SendWebRequest
// returns. isDone reads the state of the HTTP call, so a coroutine yielding it (or a host polling it) resumes
// in the first frame after the answer came; `completed` is raised then, on the main thread.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
        }

        public override bool isDone
        {
            get
            {
                _request.Poll();
                return base.isDone;
            }
        }
    }
}
