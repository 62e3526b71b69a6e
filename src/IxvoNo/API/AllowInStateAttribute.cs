/*
 * Marks a class with a connection state it may be used in; AllowMultiple lets one class carry
 * several such marks, and Inherited = false keeps subclasses from getting them.
 */
using System;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AllowInStateAttribute : Attribute
    {
        public readonly ConnectionState state;

        public AllowInStateAttribute(ConnectionState state)
        {
            this.state = state;
        }
    }
}
