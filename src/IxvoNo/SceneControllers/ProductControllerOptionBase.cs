/*
 * Gives subclasses a string-valued option bound to the ProductController on the same object, and
 * defers value changes to the next Update. Setting Value only queues a string. Update applies it
 * through SetValue when it differs from GetValue or has never been applied, then runs the actions
 * queued by ExecuteWhenValueSetted. Subclasses implement GetValue and SetValue as the string round
 * trip.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	[DisallowMultipleComponent]
	public abstract class ProductControllerOptionBase : MonoBehaviour, IBaseOption
	{
		[Readonly]
		public string ID;
        
		public ProductController ProductController { get; private set; }

		protected abstract string GetValue();

		protected abstract void SetValue(string newValue);
		private string valueToSet = null;
		/// <summary>
		/// Starts true, so the first Update always calls SetValue, with null if nothing was queued.
		/// </summary>
		private bool needToSetValue = true;
		private bool initValueSetted = false;
		private List<Action> executeListAfterValueSet = new List<Action>();

		public string GetOptionId()
		{
			return this.ID;
		}

		public Interfaces.Products.IProduct Product
		{
			get
			{
				return this.ProductController;
			}
		}

		public bool HasUnsetValue
		{
			get
			{
				return this.needToSetValue;
			}
		}

		public void ExecuteWhenValueSetted(Action a)
		{
			if (!this.needToSetValue)
			{
				a();
			} else
			{
				this.executeListAfterValueSet.Add(a);
			}
		}

		/// <summary>
		/// While a change is pending, the getter returns the queued string rather than the live
		/// state.
		/// </summary>
		public string Value
		{
			get
			{
				if (!this.needToSetValue)
				{
					return this.GetValue();
				}
				return this.valueToSet;
			}
			set
			{
				this.valueToSet = value;
				this.needToSetValue = true;
			}
		}

		protected virtual void Awake()
		{
			this.ProductController = this.GetComponent<ProductController>();
		}
		
		protected virtual void Update()
		{
			if (this.needToSetValue)
			{
				if (this.valueToSet != this.GetValue() || !this.initValueSetted)
				{
					this.SetValue(this.valueToSet);
					this.initValueSetted = true;
				}
				this.needToSetValue = false;
				this.valueToSet = null;
			}

			// Queued actions run in the order they were added, after any pending value has been
			// applied.
			while (this.executeListAfterValueSet.Count > 0)
			{
				var a = this.executeListAfterValueSet[0];
				this.executeListAfterValueSet.RemoveAt(0);
				a();
			}
		}

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor, which gives the
		/// option a fresh GUID as its ID.
		/// </summary>
		void Reset()
		{
			this.ID = Guid.NewGuid().ToString();
		}

		public virtual void ProductScaleChanged(Vector3 newScale)
		{
			
		}
    }
}
