/*
 * Attaches a path string to a class; Inherited = false keeps it off subclasses.
 */
using System;

namespace IxvoNo.uGUIForms.Attributes
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class InstantiableElementAttribute : Attribute
	{
		public readonly string path;

		public InstantiableElementAttribute(string path)
		{
			this.path = path;
		}
	}
}
