/*
 * Marks a field or property with an optional Name, which is an empty string when none is given.
 */
using System;

namespace ZALLENIX.MelnoFen.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ParamFieldAttribute : Attribute
    {
        public ParamFieldAttribute(string name = "")
        {
            Name = name;
        }

        public string Name { get; }
    }
}
