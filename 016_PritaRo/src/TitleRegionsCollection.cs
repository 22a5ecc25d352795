/*
 * Stores title regions in order in a growable array, along with a live count and a version stamp
 * that every change increments so that enumerators can detect edits. Synchronized and ReadOnly
 * wrap an existing list in private subclasses that keep no storage of their own and forward each
 * call to that list. The synchronized wrapper runs each call under a lock on the wrapped list's
 * SyncRoot, and the read-only wrapper throws NotSupportedException on any change. The untyped
 * IList and ICollection members cast their object arguments to TitleRegionBase and call the typed
 * members, so every path shares the same index checks and growth rule.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace PritaRo
{
	[Serializable]
	[ComVisible(false)]
	public class TitleRegionsCollection : IList, ICollection, ICloneable 
	{
		/// <summary>
		/// Size of a fresh backing array, also used by Clear and when Capacity is set to zero on an
		/// empty list.
		/// </summary>
		private const int DEFAULT_CAPACITY = 4;
		/// <summary>
		/// Backing store in which only the first m_count slots are live and the slots from m_count
		/// up are unused.
		/// </summary>
		private TitleRegionBase[] m_array;
		private int m_count = 0;
		[NonSerialized] 
		private int m_version = 0;

		// Default Static Constructors
		public static TitleRegionsCollection Synchronized(TitleRegionsCollection list) 
		{
			if(list == null) 
			{
				throw new ArgumentNullException("list");
			}
			// The wrapper shares the list's storage rather than copying it, so changes made
			// through either one are seen by both.
			return new SyncTitleRegionsCollection(list);
		}

		public static TitleRegionsCollection ReadOnly(TitleRegionsCollection list) 
		{
			if(list == null) 
			{
				throw new ArgumentNullException("list");
			}
			// A view, not a snapshot: later changes to the original list show through it.
			return new ReadOnlyTitleRegionsCollection(list);
		}


		// Default Constructors
		public TitleRegionsCollection() 
		{
			m_array = new TitleRegionBase[DEFAULT_CAPACITY];
		}

		public TitleRegionsCollection(int capacity) 
		{
			m_array = new TitleRegionBase[capacity];
		}

		public TitleRegionsCollection(TitleRegionsCollection c) 
		{
			// The array is sized exactly to the source, so AddRange's >= check still calls
			// EnsureCapacity, which doubles it; copying 3 items ends with capacity 6, and copying
			// an empty list ends with capacity 4.
			m_array = new TitleRegionBase[c.Count];
			AddRange(c);
		}
		public TitleRegionsCollection(TitleRegionBase[] a) 
		{
			m_array = new TitleRegionBase[a.Length];
			AddRange(a);
		}

		// makes it possible to make subclasses that don't automatically get a full depth copy
		protected enum Tag
		{
			Default
		}
		/// <summary>
		/// Leaves m_array null for the wrapper subclasses, which forward every call to another list
		/// instead of using their own storage.
		/// </summary>
		protected TitleRegionsCollection(Tag t) 
		{
			m_array = null;
		}

		public virtual ITitleRegionsCollectionEnumerator GetEnumerator() 
		{
			return new Enumerator(this);
		}
		public virtual int Capacity 
		{
			get 
			{
				return m_array.Length;
			}
			set 
			{
				// Capacity never drops below the live count, so TrimToSize cannot lose items.
				if (value < m_count) 
				{
					value = m_count;
				}
				if (value != m_array.Length) 
				{
					// A value of zero or less only reaches this point when the list is empty; a
					// default-size array is then used, so trimming an empty list leaves capacity
					// 4, not 0.
					if (value > 0) 
					{
						TitleRegionBase[] newArray = new TitleRegionBase[value];
						Array.Copy(m_array, newArray, m_count);
						m_array = newArray;
					} 
					else 
					{
						m_array = new TitleRegionBase[DEFAULT_CAPACITY];
					}
				}
			}
		}
		// AddRange
		public virtual int AddRange(TitleRegionsCollection x) 
		{
			// Grows when the result would fill or overflow the array, and EnsureCapacity either
			// doubles or jumps straight to the needed size.
			if (m_count + x.Count >= m_array.Length) 
			{
				EnsureCapacity(m_count + x.Count);
			}
			// The source's CopyTo runs after growth, so its length check passes here; the return
			// value is the new count, not the index of the first added item.
			x.CopyTo(m_array, m_count);
			m_count += x.Count;
			++m_version;
			return m_count;
		}
		public virtual int AddRange(TitleRegionBase[] x) 
		{
			if (m_count + x.Length >= m_array.Length) 
			{
				EnsureCapacity(m_count + x.Length);
			}
			Array.Copy(x, 0, m_array, m_count, x.Length);
			m_count += x.Length;
			++m_version;
			return m_count;
		}
		// TrimToSize
		public virtual void TrimToSize() 
		{
			Capacity = m_count;
		}
		private void ValidateIndex(int i) 
		{
			ValidateIndex(i, false);
		}
		private void ValidateIndex(int i, bool allowEqualEnd) 
		{
			// Reads, writes and removals need an index below m_count, while Insert passes true so
			// that index == m_count appends; with 3 items, index 3 is valid only for Insert.
			int max = allowEqualEnd ? m_count : m_count - 1;
			if (i < 0 || i > max) 
			{
				throw new System.ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", (object)i, "Specified argument was out of the range of valid values.");
			}
		}
		private void EnsureCapacity(int min) 
		{
			// When a single doubling is not enough, as when adding 10 items to a full 4-slot array
			// (8 < 14), the exact minimum of 14 is used instead.
			int newCapacity = (m_array.Length == 0) ? DEFAULT_CAPACITY : m_array.Length * 2;
			if (newCapacity < min) 
			{
				newCapacity = min;
			}
			Capacity = newCapacity;
		}
		public virtual int Count 
		{
			get 
			{
				return m_count;
			}
		}
		// CopyTo
		public virtual void CopyTo(TitleRegionBase[] array) 
		{
			CopyTo(array, 0);
		}
		public virtual void CopyTo(TitleRegionBase[] array, int start) 
		{
			// GetUpperBound(0) + 1 is the array length, so this checks that the slots from start
			// to the end can hold m_count items; with length 10 and start 8, only 2 items fit.
			if (m_count > array.GetUpperBound(0) + 1 - start) 
			{
				throw new System.ArgumentException("Destination array was not long enough.");
			}
			Array.Copy(m_array, 0, array, start, m_count);
		}
		public virtual bool IsSynchronized 
		{
			get 
			{
				// An array always reports false here, so only the Synchronized wrapper returns
				// true.
				return m_array.IsSynchronized;
			}
		}
		public virtual object SyncRoot 
		{
			get 
			{
				return m_array.SyncRoot;
			}
		}
		// indexer
		public virtual TitleRegionBase this[int index] 
		{
			get 
			{
				ValidateIndex(index);
				return m_array[index];
			}
			set 
			{
				// The index is checked before the version is incremented, so a bad index leaves
				// running enumerators valid.
				ValidateIndex(index);
				++m_version ;
				m_array[index] = value;
			}
		}
		// Add
		public virtual int Add ( TitleRegionBase  item ) 
		{
			if (m_count == m_array.Length) 
			{
				EnsureCapacity(m_count + 1);
			}
			m_array[m_count] = item ;
			m_version++;
			// The post-increment returns the new item's index, as IList.Add expects, and then
			// grows the count.
			return m_count++;
		}
		// Clear
		public virtual void Clear() 
		{
			++m_version;
			// Replaces the array rather than clearing it, which drops any grown capacity back to
			// the default.
			m_array = new TitleRegionBase[DEFAULT_CAPACITY];
			m_count = 0;  
		}
		// Clone
		public virtual object Clone() 
		{
			int count = Count;
			TitleRegionsCollection newColl = new TitleRegionsCollection(count);
			// Shallow copy: the new list holds the same region objects, its array is sized to the
			// count, and it carries over the version.
			CopyTo(newColl.m_array, 0);
			newColl.m_count = count;
			newColl.m_version = m_version;
			return newColl;
		}
		// Contains
		public virtual bool Contains( TitleRegionBase item) 
		{
			for (int ix = 0; ix != m_count; ++ix) 
			{
				// Linear search that uses each stored element's Equals and stops at the first
				// match.
				if ( object.Equals ( m_array[ix], item ) ) 
				{
					return true;
				}
			}
			return false;
		}
		// IndexOf
		public virtual int IndexOf( TitleRegionBase item) 
		{
			// Returns the first match, so later duplicates are never found here.
			for (int ix = 0; ix != m_count; ++ix) 
			{
				if ( object.Equals ( m_array[ix], item ) ) 
				{
					return ix;
				}
			}
			return -1;
		}
		// Insert
		public virtual void Insert(int index, TitleRegionBase item) 
		{
			ValidateIndex(index, true); // throws
			if (m_count == m_array.Length) 
			{
				EnsureCapacity(m_count + 1);
			}
			// Shifts the tail one slot to the right to open a gap; inserting at m_count skips the
			// shift and appends.
			if (index < m_count) 
			{
				Array.Copy(m_array, index, m_array, index + 1, m_count - index);
			}
			m_array[index] = item;
			++m_count;
			++m_version;
		}
		// Remove
		public virtual void Remove( TitleRegionBase item) 		
		{
			// Only the first equal item is removed, and an item that is not in the list causes an
			// exception instead of a silent no-op.
			int i = IndexOf(item);
			if (i < 0) 
			{
				throw new System.ArgumentException("Cannot remove the specified item because it was not found in the specified Collection.");
			}
			++m_version;
			RemoveAt(i);
		}
		// RemoveAt
		public virtual void RemoveAt(int index) 
		{
			ValidateIndex(index); 
			// The count shrinks first, so m_count - index is the number of items after the removed
			// slot that move left.
			--m_count;
			if (index < m_count) 
			{
				Array.Copy(m_array, index + 1, m_array, index, m_count - index);
			}
			// Copies a null from a one-slot array into the now unused last slot, so that slot no
			// longer references the item that moved.
			TitleRegionBase[] temp = new TitleRegionBase[1];
			Array.Copy(temp, 0, m_array, m_count, 1);
			++m_version;
		}

		// IsFixedSize
		public virtual bool IsFixedSize 
		{
			get 
			{
				return false;
			}
		}
		// IsReadOnly
		public virtual bool IsReadOnly 
		{
			get 
			{
				return false;
			}
		}
		// End Interface 
		// Creation of Enumerator below
		public interface ITitleRegionsCollectionEnumerator 
		{
			/// <summary>
			/// Typed enumeration contract; because GetEnumerator returns it, foreach over the
			/// collection yields TitleRegionBase without casts.
			/// </summary>
			TitleRegionBase Current { get; }
			bool MoveNext();
			void Reset();
		}


		/// <summary>
		/// Starts before the first item and records the list's version when created; any later
		/// change to the list makes MoveNext throw InvalidOperationException.
		/// </summary>
		private class Enumerator : IEnumerator, ITitleRegionsCollectionEnumerator 
		{
			private TitleRegionsCollection m_collection;
			private int m_index;
			private int m_version;
			
			internal Enumerator(TitleRegionsCollection tc) 
			{
				m_collection = tc;
				m_index = -1;
				m_version = tc.m_version;
			}
			
			public TitleRegionBase Current 
			{
				get 
				{
					// Goes through the indexer, so reading Current before MoveNext or after the
					// end throws ArgumentOutOfRangeException.
					return m_collection[m_index];
				}
			}
			
			public bool MoveNext() 
			{
			    if (m_version != m_collection.m_version) 
					{
						throw new InvalidOperationException( "Collection was modified; enumeration operation may not execute." );
					}
					++m_index;
					// Returns false once the index reaches Count, which also ends the loop for an
					// empty list on the first call.
					return (m_index >= m_collection.Count ) ?  false : true;
				}

				public void Reset() 
				{
					// Rewinds only the position and keeps the recorded version, so a list changed
					// since creation still fails on the next MoveNext.
					m_index = -1;
				}
				
				// handle some methods verbosely in order
				// to provide some type safety externally
				object IEnumerator.Current 
				{
					get 
					{
						return Current;
					}
				}

			}
		void ICollection.CopyTo(Array array, int start) 
		{
			// Has no length check of its own, so Array.Copy rejects a destination that is too
			// short or of an incompatible element type.
			TitleRegionBase[] items = new TitleRegionBase[Count];
			CopyTo(items, 0);
			Array.Copy(items, 0, array, start, items.Length);
		}

		object IList.this[int i] 
		{
			get 
			{
				return this[i];
			}
			set 
			{
				// The cast throws InvalidCastException for objects that are not TitleRegionBase,
				// which keeps the list type-checked for untyped callers.
				this[i] = (TitleRegionBase)value;
			}
		}
		int IList.Add(object x) 
		{
			return Add((TitleRegionBase)x);
		}
		bool IList.Contains(object x) 
		{
			return Contains((TitleRegionBase)x);
		}
		int IList.IndexOf(object x) 
		{
			return IndexOf((TitleRegionBase)x);
		}
		void IList.Insert(int pos, object x) 
		{
			Insert(pos, (TitleRegionBase)x);
		}
		void IList.Remove(object x) 
		{
			Remove((TitleRegionBase)x);
		}
		void IList.RemoveAt(int pos) 
		{
			RemoveAt(pos);
		}
		IEnumerator IEnumerable.GetEnumerator() 
		{
			// Enumerator implements IEnumerator, and the wrappers return the wrapped list's
			// enumerator, so this cast succeeds.
			return (IEnumerator)GetEnumerator();
		}

		/// <summary>
		/// Each override locks the wrapped list's SyncRoot around a single forwarded call, so each
		/// call is atomic but a sequence of calls is not unless the caller locks SyncRoot.
		/// </summary>
		private class SyncTitleRegionsCollection : TitleRegionsCollection 
		{
			private TitleRegionsCollection m_collection;
			private Object m_root;
			internal SyncTitleRegionsCollection(TitleRegionsCollection list) : base(Tag.Default) 
			{
				// Captured once here, so the lock object is whatever the list reported as its
				// SyncRoot at wrapping time.
				m_root = list.SyncRoot;
				m_collection = list;
			}

			public override void CopyTo(TitleRegionBase[] array) 
			{
				lock(m_root) 
				{
					m_collection.CopyTo(array);
				}
			}
			public override void CopyTo(TitleRegionBase[] array, int start) 
			{
				lock(m_root) 
				{
					m_collection.CopyTo(array, start);
				}
			}

			public override int Count 
			{
				get 
				{
					int count; lock(m_root) 
							  { 
						count = m_collection.Count; 
							  } 
					return count;
				}
			}
			public override bool IsSynchronized 
			{
				get 
				{
					return true;
				}
			}
			public override object SyncRoot 
			{
				get 
				{
					return m_root;
				}
			}
			public override TitleRegionBase this[int i] 
			{
				get 
				{
					TitleRegionBase tempReturn; lock(m_root) 
											{ 
							tempReturn = m_collection[i]; 
											} 
					return tempReturn;
				}
				set 
				{
					lock(m_root) 
					{
						m_collection[i] = value;
					}
				}
			}
			public override int Add(TitleRegionBase x) 
			{
				int tempReturn; lock(m_root) 
								{ 
						tempReturn = m_collection.Add(x); 
								} 
				return tempReturn;
			}

			public override void Clear() 
			{
				lock(m_root) 
				{
					m_collection.Clear();
				}
			}

			public override bool Contains(TitleRegionBase x) 
			{
				bool tempReturn; lock(m_root) 
								 { 
						tempReturn = m_collection.Contains(x); 
								 } 
				return tempReturn;
			}
			public override int IndexOf(TitleRegionBase x) 
			{
				int tempReturn; lock(m_root) 
								{ 
						tempReturn = m_collection.IndexOf(x); 
								} 
				return tempReturn;
			}
			public override void Insert(int pos, TitleRegionBase x) 
			{
				lock(m_root) 
				{
					m_collection.Insert(pos,x);
				}
			}
			public override void Remove(TitleRegionBase x) 
			{
				lock(m_root) 
				{
					m_collection.Remove(x);
				}
			}
			public override void RemoveAt(int pos) 
			{
				lock(m_root) 
				{
					m_collection.RemoveAt(pos);
				}
			}
			public override bool IsFixedSize 
			{
				get 
				{
					return m_collection.IsFixedSize;
				}
			}
			public override bool IsReadOnly 
			{
				get 
				{
					return m_collection.IsReadOnly;
				}
			}
			public override TitleRegionsCollection.ITitleRegionsCollectionEnumerator GetEnumerator() 
			{
				ITitleRegionsCollectionEnumerator tempReturn; lock(m_root) 
															  { 
						// Only creating the enumerator happens under the lock; stepping through it
						// later runs unlocked.
						tempReturn = m_collection.GetEnumerator(); 
															  }
				return tempReturn;
			}

			public override int Capacity 
			{
				get 
				{
					int tempReturn; lock(m_root) 
									{ 
							tempReturn = m_collection.Capacity; 
									} 
					return tempReturn;
				}
				set 
				{
					lock(m_root) 
					{
						m_collection.Capacity = value;
					}
				}
			}
			public override int AddRange(TitleRegionsCollection x) 
			{
				int tempReturn; lock(m_root) 
								{ 
						tempReturn = m_collection.AddRange(x); 
								}
				return tempReturn;
			}
			public override int AddRange(TitleRegionBase[] x) 
			{ 
				int tempReturn; lock(m_root) 
								{ 
						tempReturn = m_collection.AddRange(x); 
								}
				return tempReturn;
			}
		}

		/// <summary>
		/// Read members forward to the wrapped list, and every member that would change it throws
		/// NotSupportedException.
		/// </summary>
		private class ReadOnlyTitleRegionsCollection : TitleRegionsCollection 
		{
			private TitleRegionsCollection m_collection;
			internal ReadOnlyTitleRegionsCollection(TitleRegionsCollection list) : base(Tag.Default) 
			{
				m_collection = list;
			}

			public override void CopyTo(TitleRegionBase[] array) 
			{
				m_collection.CopyTo(array);
			}
			public override void CopyTo(TitleRegionBase[] array, int start) 
			{
				m_collection.CopyTo(array,start);
			}

			public override int Count 
			{
				get 
				{
					return m_collection.Count;
				}
			}
			public override bool IsSynchronized 
			{
				get 
				{
					return m_collection.IsSynchronized;
				}
			}
			public override object SyncRoot 
			{
				get 
				{
					return m_collection.SyncRoot;
				}
			}
			public override TitleRegionBase this[int i] 
			{
				get 
				{
					return m_collection[i];
				}
				set 
				{
					throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}
			public override int Add(TitleRegionBase x) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void Clear() 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override bool Contains(TitleRegionBase x) 
			{
				return m_collection.Contains(x);
			}
			public override int IndexOf(TitleRegionBase x) 
			{
				return m_collection.IndexOf(x);
			}
			public override void Insert(int pos, TitleRegionBase x) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void Remove(TitleRegionBase x) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void RemoveAt(int pos) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override bool IsFixedSize 
			{
				get 
				{
					// Reports fixed size because Add, Insert and every removal throw here.
					return true;
				}
			}
			public override bool IsReadOnly 
			{
				get 
				{
					return true;
				}
			}
			public override TitleRegionsCollection.ITitleRegionsCollectionEnumerator GetEnumerator() 
			{
				return m_collection.GetEnumerator();
			}
			public override int Capacity 
			{
				get 
				{
					return m_collection.Capacity;
				}
				set 
				{
					throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}
			public override int AddRange(TitleRegionsCollection x) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override int AddRange(TitleRegionBase[] x) 
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
		}

	}

}
