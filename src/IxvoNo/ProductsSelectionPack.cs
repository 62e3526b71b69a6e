using System;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo
{
	/// <summary>
	/// what the scene tells the forms about the selected products (in IxvoNo: the scene node, UI node, Document form and options menu all see it)
	/// </summary>
	public class ProductsSelectionPack
	{
		/// <summary>
		/// Readonly fields, but the lists themselves can still be changed by whoever holds them.
		/// </summary>
		public readonly List<ProductData> products;
		public readonly List<ProductControllerOptionBase> options;
		/// <summary>
		/// A function rather than a value, so the centre is read each time it is called.
		/// </summary>
		public readonly Func<Vector3> groupCenter;
		public readonly Vector3 groupBoundsSize;
		public readonly bool withHandlers;
		public readonly bool productsBelongToSingleGroup;

		public ProductsSelectionPack(List<ProductData> products, List<ProductControllerOptionBase> options, Func<Vector3> groupCenter,
			Vector3 groupBoundsSize, bool withHandlers, bool productsBelongToSingleGroup)
		{
			this.products = products;
			this.options = options;
			this.groupCenter = groupCenter;
			this.groupBoundsSize = groupBoundsSize;
			this.withHandlers = withHandlers;
			this.productsBelongToSingleGroup = productsBelongToSingleGroup;
		}
	}
}
