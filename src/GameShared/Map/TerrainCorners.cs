using System;
using System.ComponentModel;
using System.Globalization;

namespace GameShared.Map
{
    /// <summary>
    /// The terrain types at the four corners of a tile, in the order bottom right, bottom left,
    /// top left, top right. Compared by value, so it can key the corners-to-tile dictionary; its
    /// text form ("A,B,C,D") is also its JSON dictionary key.
    /// </summary>
    [TypeConverter(typeof(TerrainCornersConverter))]
    public class TerrainCorners : IEquatable<TerrainCorners>
    {
        private readonly TerrainType[] m_corners;

        public TerrainCorners(TerrainType bottomRight, TerrainType bottomLeft, TerrainType topLeft, TerrainType topRight)
            : this(new TerrainType[] { bottomRight, bottomLeft, topLeft, topRight })
        {
        }

        public TerrainCorners(TerrainType[] corners)
        {
            if (corners == null || corners.Length != 4)
            {
                throw new ArgumentException("Error: a tile has exactly four corners.", "corners");
            }
            m_corners = (TerrainType[])corners.Clone();
        }

        public bool Equals(TerrainCorners other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            for (int i = 0; i < m_corners.Length; ++i)
            {
                if (m_corners[i] != other.m_corners[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TerrainCorners);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (TerrainType corner in m_corners)
            {
                hash = hash * 31 + (int)corner;
            }
            return hash;
        }

        public override string ToString()
        {
            return string.Join(",", m_corners);
        }

        public static TerrainCorners Parse(string text)
        {
            string[] names = text.Split(',');
            var corners = new TerrainType[names.Length];
            for (int i = 0; i < names.Length; ++i)
            {
                corners[i] = (TerrainType)Enum.Parse(typeof(TerrainType), names[i].Trim());
            }
            return new TerrainCorners(corners);
        }

        /// <summary>
        /// Lets JSON dictionary keys be read back from the text form.
        /// </summary>
        private class TerrainCornersConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                string text = value as string;
                return text != null ? Parse(text) : base.ConvertFrom(context, culture, value);
            }
        }
    }
}
