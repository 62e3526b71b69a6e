using System;
using System.Reflection;

namespace IxvoNo.Common
{
    public static class AttributeUtil
    {
        public static TAttribute GetAttributeOfType<TAttribute>(Type type) where TAttribute : Attribute
        {
            return type.GetCustomAttribute<TAttribute>(true);
        }

        public static TAttribute GetAttributeOfType<TAttribute, T>() where TAttribute : Attribute
        {
            return GetAttributeOfType<TAttribute>(typeof(T));
        }
    }
}
