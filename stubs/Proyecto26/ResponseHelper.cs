// Stand-in for Proyecto26.ResponseHelper (REST client): what came back for a request.
namespace Proyecto26
{
    public class ResponseHelper
    {
        internal ResponseHelper(string text)
        {
            Text = text;
        }

        /// <summary>The body the server answered with.</summary>
        public string Text { get; }
    }
}
