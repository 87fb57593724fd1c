/*
 * Keeps at most Capacity items as a stack that drops its oldest item when a push goes over the
 * limit. The disposing variant also disposes the items it drops or clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace zallaLia.Mobile.Core.Utilities
{
	public class LimitedStack<TModel> where TModel : class
	{
		protected int Capacity;

		protected List<TModel> Container { get; set; }

		public LimitedStack(int capacity)
		{
			Container = new List<TModel>();
			Capacity = capacity;
			// A capacity of zero or less throws InvalidOperationException.
			if (capacity <= 0) {
				throw new InvalidOperationException(
                    "You cannot create a LimitedStack with a capacity of 0 items or less..."
				);
			}
		}

		public bool Any()
		{
			return Container.Any();
		}

		public virtual void Clear()
		{
			this.Container.Clear();
		}

		public int Count {
			get {
				return this.Container.Count;
			}
		}
			
		public virtual void Push(TModel item)
		{
			this.Container.Add(item);
			// Eviction takes the bottom, oldest item: with capacity 2, pushing A, B and C leaves B
			// and C, and Pop then returns C.
			if (Container.Count > Capacity) {
				Container.RemoveAt(0);
			}
		}

		/// <summary>
		/// Returns null on an empty stack instead of throwing.
		/// </summary>
		public virtual TModel Pop()
		{
			if (Container.Any()) {
				var item = Container.ElementAt (Container.Count - 1);
				Container.RemoveAt (Container.Count - 1);
				return item;
			}
			else
				return null;
		}

	}

	public class LimitedDisposingStack<TModel> : LimitedStack<TModel> where TModel:class, IDisposable
	{
		public LimitedDisposingStack(int capacity):base(capacity)
		{
		}

		public override void Push(TModel item)
		{
			this.Container.Add(item);
			if (Container.Count > Capacity) {
				var itemToDispose = Container[0];
				Container.RemoveAt (0);
				// Item at the front expires, so we need to dispose of it!
				itemToDispose.Dispose ();
			}
		}

		/// <summary>
		/// Pop hands its item to the caller undisposed; only Clear and eviction dispose items.
		/// </summary>
		public override void Clear()
		{
			foreach (var item in this.Container) {
				item.Dispose ();
			}
			this.Container.Clear();
		}
	}
}
