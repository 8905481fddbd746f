/*
 * A typed list over CollectionBase holding an entity's orders. Each member forwards to the base
 * List, and the indexer casts the stored item back to FetchOrder.
 */
using System;
using System.Collections;

namespace Ralviro.Crm.Fetch
{
	public class FetchOrderCollection : CollectionBase 
	{  
		public FetchOrderCollection() {}

		public FetchOrder this[int index]  {
			get  {
				return ((FetchOrder)(List[index]));
			}
			set  {
				List[index] = value;
			}
		}

		public int Add(FetchOrder value)  {
			return List.Add(value);
		}

		public int IndexOf(FetchOrder value)  {
			return List.IndexOf(value);
		}

		public void Insert(int index, FetchOrder value)  {
			List.Insert(index, value);
		}

		public void Remove(FetchOrder value)  {
			List.Remove(value);
		}

		public bool Contains(FetchOrder value)  {
			return List.Contains(value);
		}
	}
}
