// Stand-in for UnityEngine.Rect (Unity engine): 2D rectangle given by position and size, with settable edges.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        private float _xMin;
        private float _yMin;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _xMin = x;
            _yMin = y;
            _width = width;
            _height = height;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public float x
        {
            get => _xMin;
            set => _xMin = value;
        }

        public float y
        {
            get => _yMin;
            set => _yMin = value;
        }

        public float width
        {
            get => _width;
            set => _width = value;
        }

        public float height
        {
            get => _height;
            set => _height = value;
        }

        [JsonIgnore]
        public Vector2 size
        {
            get => new Vector2(_width, _height);
            set
            {
                _width = value.x;
                _height = value.y;
            }
        }

        /// <summary>Setting the centre moves the rectangle and keeps its size.</summary>
        [JsonIgnore]
        public Vector2 center
        {
            get => new Vector2(_xMin + _width / 2f, _yMin + _height / 2f);
            set
            {
                _xMin = value.x - _width / 2f;
                _yMin = value.y - _height / 2f;
            }
        }

        [JsonIgnore]
        public Vector2 min
        {
            get => new Vector2(xMin, yMin);
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
        }

        [JsonIgnore]
        public Vector2 max
        {
            get => new Vector2(xMax, yMax);
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        /// <summary>Setting the left edge keeps the right edge where it is.</summary>
        [JsonIgnore]
        public float xMin
        {
            // For a negative width this stub gives the smaller edge, unlike Unity, which returns
            // the stored x: x 5, width -2 gives 3 here, 5 in Unity.
            get => Math.Min(_xMin, _xMin + _width);
            set
            {
                float oldXMax = xMax;
                _xMin = value;
                _width = oldXMax - _xMin;
            }
        }

        [JsonIgnore]
        public float yMin
        {
            get => Math.Min(_yMin, _yMin + _height);
            set
            {
                float oldYMax = yMax;
                _yMin = value;
                _height = oldYMax - _yMin;
            }
        }

        /// <summary>Setting the right edge keeps the left edge where it is.</summary>
        [JsonIgnore]
        public float xMax
        {
            // Likewise this gives the larger edge where Unity returns x plus width, so Contains
            // here still finds points in a rectangle of negative width.
            get => Math.Max(_xMin, _xMin + _width);
            set => _width = value - _xMin;
        }

        [JsonIgnore]
        public float yMax
        {
            get => Math.Max(_yMin, _yMin + _height);
            set => _height = value - _yMin;
        }

        /// <summary>True when the point is inside (left and bottom edges included, right and top excluded).</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }
    }
}
