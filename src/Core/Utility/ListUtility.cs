namespace JalvaLix.Core.Utility
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

    public static class ListUtility
    {
		/// <summary>
		/// Uses List.Contains equality, so duplicates by that equality are skipped.
		/// </summary>
		public static void AddIfNotExists<T>(this List<T> list, T item)
		{
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}

		/// <summary>
		/// Adds the item if it does not already exist in the list and puts it in the right spot.
		/// Removes the item then adds it to the position if the item exists.
		/// </summary>
		/// <typeparam name="T">The type of object in the <see cref="List{T}"/> to search for.</typeparam>
		/// <param name="list">The list to update.</param>
		/// <param name="position">The position to insert the item.</param>
		/// <param name="item">The object to locate in list. The value can be null for reference types.</param>
		public static void InsertOrMoveTo<T>(this List<T> list, int position, T item)
		{
			// Position applies after removal, so moving an item toward the end lands one index
			// earlier than in the original list.
			if (list.Contains(item))
			{
				list.Remove(item);
			}

			list.Insert(position, item);
		}
    }
}
