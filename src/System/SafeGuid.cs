/*
 * Value type wrapping a System.Guid, with implicit conversions both ways so it can stand in
 * wherever a Guid is expected. Every comparison, equality check, hash and format call forwards to
 * the wrapped Guid. Overloads accept a Guid, another SafeGuid, or a nullable of either.
 */
using System;

namespace System
{
    public struct SafeGuid : IFormattable, IComparable, IComparable<Guid>, IEquatable<Guid>, IComparable<SafeGuid>, IEquatable<SafeGuid>
    {
        static SafeGuid s_empty = new SafeGuid(Guid.Empty);

        Guid m_backing;

        public SafeGuid(string i_s)
        {
            // Guid's string constructor throws on null or on badly formatted input.
            m_backing = new Guid(i_s);
        }

        public SafeGuid(Guid i_g)
        {
            m_backing = i_g;
        }

        public static SafeGuid Empty
        {
            get
            {
                return s_empty;
            }
        }

        public static implicit operator Guid(SafeGuid i_this)
        {
            return i_this.m_backing;
        }

        public static implicit operator SafeGuid(Guid i_that)
        {
            return new SafeGuid(i_that);
        }

        public static SafeGuid NewGuid()
        {
            return new SafeGuid(Guid.NewGuid());
        }

        /// <summary>
        /// Behaves exactly like the string constructor, including its exceptions.
        /// </summary>
        public static SafeGuid Parse(string i_s)
        {
            return new SafeGuid(i_s);
        }

        public static bool operator ==(SafeGuid i_this, Guid i_g)
        {
            return i_this.m_backing == i_g;
        }

        public static bool operator ==(SafeGuid i_this, SafeGuid i_g)
        {
            return i_this.m_backing == i_g.m_backing;
        }

        public static bool operator !=(SafeGuid i_this, Guid i_g)
        {
            return i_this.m_backing != i_g;
        }

        public static bool operator !=(SafeGuid i_this, SafeGuid i_g)
        {
            return i_this.m_backing != i_g.m_backing;
        }

        /// <summary>
        /// A null right-hand side is never equal, so == gives false and != gives true.
        /// </summary>
        public static bool operator ==(SafeGuid i_this, Nullable<SafeGuid> i_g)
        {
            return i_g.HasValue && i_g.Value.m_backing == i_this.m_backing;
        }

        public static bool operator !=(SafeGuid i_this, Nullable<SafeGuid> i_g)
        {
            return !i_g.HasValue || i_g.Value.m_backing != i_this.m_backing;
        }

        public static bool operator ==(SafeGuid i_this, Nullable<Guid> i_g)
        {
            return i_g.HasValue && i_g.Value == i_this.m_backing;
        }

        public static bool operator !=(SafeGuid i_this, Nullable<Guid> i_g)
        {
            return !i_g.HasValue || i_g.Value != i_this.m_backing;
        }

        /// <summary>
        /// A boxed Guid and a boxed SafeGuid both compare by value; anything else, including null,
        /// is unequal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o is Guid)
            {
                return m_backing == (Guid)o;
            }

            return o is SafeGuid && m_backing == ((SafeGuid)o).m_backing;
        }

        public bool Equals(Guid i_g)
        {
            return m_backing == i_g;
        }

        public bool Equals(SafeGuid i_g)
        {
            return m_backing == i_g.m_backing;
        }

        /// <summary>
        /// Matches the wrapped Guid's hash, so a SafeGuid and an equal Guid hash alike, which keeps
        /// hashing consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return m_backing.GetHashCode();
        }

        public override string ToString()
        {
            return m_backing.ToString();
        }

        /// <summary>
        /// Accepts the standard Guid format specifiers N, D, B, P and X.
        /// </summary>
        public string ToString(string fmt)
        {
            return m_backing.ToString(fmt);
        }

        string IFormattable.ToString(string fmt, IFormatProvider pv)
        {
            return m_backing.ToString(fmt, pv);
        }

        // IComparable
        int IComparable.CompareTo(object o)
        {
            if (o is SafeGuid)
            {
                return m_backing.CompareTo(((SafeGuid)o).m_backing);
            }

            // Anything else goes to Guid.CompareTo(object), which accepts a boxed Guid, returns 1
            // for null, and throws ArgumentException for any other type.
            return m_backing.CompareTo(o);
        }

        public int CompareTo(Guid i_g)
        {
            return m_backing.CompareTo(i_g);
        }

        public int CompareTo(SafeGuid i_g)
        {
            return m_backing.CompareTo(i_g.m_backing);
        }
    }
}
