using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorteRa.Core
{
	/// <summary>
	/// An ordered pair of values.
	/// </summary>
	public class Pair<A, B>
	{
		public Pair(A first, B second)
		{
			First = first;
			Second = second;
		}
		public A First { get; set; }
		public B Second { get; set; }
	}

	/// <summary>
	/// A BindingList over a list the caller supplies (for example a SelfKeyedCollection).
	/// </summary>
	public class BindingListEx<T> : BindingList<T>
	{
		public BindingListEx(IList<T> list) : base(list) { }
	}

	/// <summary>
	/// A KeyedCollection whose key is the item itself, so Contains(item) is a hash lookup and an
	/// item can be held only once.
	/// </summary>
	public class SelfKeyedCollection<T> : KeyedCollection<T, T>
	{
		protected override T GetKeyForItem(T item)
		{
			return item;
		}
	}
}
