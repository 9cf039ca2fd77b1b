/*
 * Marks a field with a yes-or-no cloneable flag. Yes and No are shared instances, and Default is
 * the same object as Yes, so equality and the default check depend only on the flag value.
 */
using System;

namespace ZALLENIX.MelnoFen.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CloneableAttribute : Attribute
    {
        public CloneableAttribute(bool cloneable)
        {
            Cloneable = cloneable;
        }

        public bool Cloneable { get; }

        public static readonly CloneableAttribute Yes = new CloneableAttribute(true);
        public static readonly CloneableAttribute No = new CloneableAttribute(false);
        public static readonly CloneableAttribute Default = Yes;

        /// <summary>
        /// Two attributes are equal when they are the same object or when both carry the same
        /// Cloneable value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            var other = obj as CloneableAttribute; // use as and null check rather than direct casting for backwards compatibility
            return (other != null) && (other.Cloneable == Cloneable);
        }

        public override int GetHashCode()
        {
            return Cloneable.GetHashCode();
        }

        /// <summary>
        /// Returns true for any attribute whose flag is true, because Default is Yes.
        /// </summary>
        public override bool IsDefaultAttribute()
        {
            return Equals(Default);
        }
    }
}
