/*
 * Serializable holder for the name of the downloaded bundles pack.
 */
using System;

namespace IxvoNo.ProductsBank
{
	[Serializable]
	public class CacheData
	{
		public string downloadedBundlesPackName; 
	}
}
