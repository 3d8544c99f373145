// Stand-in for UnityEngine.Texture2D (Unity engine): a real pixel array that SetPixel(s)/GetPixel(s) write and read.
// Apply() counts uploads (there is no GPU); pixels start transparent black.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture size must not be negative.");
            }
            _width = width;
            _height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height)))) : 1;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        public int mipmapCount { get; }

        /// <summary>How many times Apply() has been called (the stand-in's record of uploads).</summary>
        public int applyCount { get; private set; }

        public override int width
        {
            get { return _width; }
            set { throw new InvalidOperationException("Texture2D width can't be set; use Reinitialize."); }
        }

        public override int height
        {
            get { return _height; }
            set { throw new InvalidOperationException("Texture2D height can't be set; use Reinitialize."); }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return;
            }
            _pixels[y * _width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (_width == 0 || _height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            // Out-of-range reads follow the wrap mode.
            x = WrapIndex(x, _width);
            y = WrapIndex(y, _height);
            return _pixels[y * _width + x];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            if (colors.Length < _pixels.Length)
            {
                throw new ArgumentException("SetPixels called with an array smaller than the texture.");
            }
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            if (colors.Length < _pixels.Length)
            {
                throw new ArgumentException("SetPixels32 called with an array smaller than the texture.");
            }
            for (int i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = colors[i];
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[_pixels.Length];
            for (int i = 0; i < _pixels.Length; i++)
            {
                result[i] = _pixels[i];
            }
            return result;
        }

        public void Apply()
        {
            applyCount++;
        }

        public void Apply(bool updateMipmaps)
        {
            Apply();
        }

        public bool Reinitialize(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
            return true;
        }

        private int WrapIndex(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Clamp(i, 0, size - 1);
            }
            int m = i % size;
            return m < 0 ? m + size : m;
        }
    }
}
