/*
 * A typed list over CollectionBase holding the link entities of an entity. Each member forwards to
 * the base List, and the indexer casts the stored item back to FetchLinkEntity.
 */
using System;
using System.Collections;

namespace Ralviro.Crm.Fetch
{
	public class FetchLinkEntityCollection : CollectionBase 
	{  
		public FetchLinkEntityCollection() {}

		public FetchLinkEntity this[int index]  {
			get  {
				return ((FetchLinkEntity)(List[index]));
			}
			set  {
				List[index] = value;
			}
		}

		public int Add(FetchLinkEntity value)  {
			// Returns the position at which the item was added.
			return List.Add(value);
		}

		public int IndexOf(FetchLinkEntity value)  {
			return List.IndexOf(value);
		}

		public void Insert(int index, FetchLinkEntity value)  {
			List.Insert(index, value);
		}

		public void Remove(FetchLinkEntity value)  {
			List.Remove(value);
		}

		public bool Contains(FetchLinkEntity value)  {
			return List.Contains(value);
		}
	}
}
