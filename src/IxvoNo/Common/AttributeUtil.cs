/*
 * Reads a single attribute of a chosen kind from a type, given either as a Type or as a type
 * argument.
 */
using System;

namespace IxvoNo.Common
{
    public static class AttributeUtil
    {
        public static TAttribute GetAttributeOfType<TAttribute>(Type type) where TAttribute : Attribute
        {
            // Passing false skips base classes, and the call returns null when the attribute is
            // absent.
            return (TAttribute)Attribute.GetCustomAttribute(type, typeof(TAttribute), false);
        }

        public static TAttribute GetAttributeOfType<TAttribute, T>() where TAttribute : Attribute
        {
            return GetAttributeOfType<TAttribute>(typeof(T));
        }
    }
}
