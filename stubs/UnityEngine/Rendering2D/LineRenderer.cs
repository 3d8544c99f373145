// Stand-in for UnityEngine.LineRenderer (Unity engine): holds its points; positionCount resizes the list.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set
            {
                int count = Math.Max(0, value);
                Array.Resize(ref _positions, count);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer position index out of range.");
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer position index out of range.");
            }
            return _positions[index];
        }
    }
}
