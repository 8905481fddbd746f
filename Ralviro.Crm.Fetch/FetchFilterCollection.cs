/*
 * Typed list of nested filters kept in CollectionBase's inner List; a parent filter writes them in
 * list order after its conditions, and FetchFilter.FromXml fills it recursively.
 */
using System;
using System.Collections;

namespace Ralviro.Crm.Fetch
{
	public class FetchFilterCollection : CollectionBase 
	{  
		public FetchFilterCollection() {}

		public FetchFilter this[int index]  {
			get  {
				return ((FetchFilter)(List[index]));
			}
			set  {
				List[index] = value;
			}
		}

		/// <summary>
		/// Returns the index the filter was stored at.
		/// </summary>
		public int Add(FetchFilter value)  {
			return List.Add(value);
		}

		public int IndexOf(FetchFilter value)  {
			return List.IndexOf(value);
		}

		public void Insert(int index, FetchFilter value)  {
			List.Insert(index, value);
		}

		public void Remove(FetchFilter value)  {
			List.Remove(value);
		}

		public bool Contains(FetchFilter value)  {
			return List.Contains(value);
		}
	}
}
