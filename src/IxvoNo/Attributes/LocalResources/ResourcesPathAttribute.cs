/*
 * Attaches one resources path string to a class, at most once, and subclasses do not inherit it.
 */
using System;

namespace IxvoNo.Attributes.LocalResources
{
	[AttributeUsage(AttributeTargets.Class
	               , AllowMultiple = false
		           , Inherited = false) ]
	public class ResourcesPathAttribute : Attribute
	{
		public readonly string resourcesPath;
		/// <summary>
		/// Passing false means using this constructor raises a compiler warning rather than an
		/// error, so existing uses still build.
		/// </summary>
		[Obsolete("use namespace and class name instead", false)]
		public ResourcesPathAttribute(string resourcesPath){
			this.resourcesPath = resourcesPath;
		}
	}
}
