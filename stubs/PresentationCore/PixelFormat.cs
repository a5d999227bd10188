// Stand-in for WPF's System.Windows.Media.PixelFormat under Mono (runtime only): a pixel layout, told apart by its name and bits per pixel (the image core's pixel structs hold one each).
using System;

namespace System.Windows.Media
{
    public struct PixelFormat : IEquatable<PixelFormat>
    {
        private readonly string name;
        private readonly int bitsPerPixel;

        internal PixelFormat(string name, int bitsPerPixel)
        {
            this.name = name;
            this.bitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get { return bitsPerPixel; } }

        public bool Equals(PixelFormat other)
        {
            return name == other.name && bitsPerPixel == other.bitsPerPixel;
        }

        public override bool Equals(object obj)
        {
            return obj is PixelFormat && Equals((PixelFormat)obj);
        }

        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode() ^ bitsPerPixel;
        }

        public static bool operator ==(PixelFormat left, PixelFormat right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PixelFormat left, PixelFormat right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return name ?? "Default";
        }
    }
}
