/*
 * Keeps items in an observable collection under a key, and replacing the key raises
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalvaLix.Core
{
	public class Grouping<K, T> : ObservableCollection<T>
	{
		private K _key;

		public Grouping(K key, IEnumerable<T> items)
		{
			Key = key;
			foreach (var item in items)
			{
				// Adding through Items skips per-item CollectionChanged events during
				// construction.
				Items.Add(item);
			}
		}

		public K Key
		{
			get { return _key; }
			set
			{
				this._key = value;
				OnPropertyChanged(new PropertyChangedEventArgs("Key"));
			}
		}
	}
}
