// Stand-in for the game engine (UnityEngine): textures as plain pixel buffers.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Pixels row by row from the bottom-left; Apply() does nothing (no GPU).</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>New size; the pixels are cleared.</summary>
        public bool Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            pixels = new Color[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels: the array must have width * height colours.");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply()
        {
        }
    }
}
