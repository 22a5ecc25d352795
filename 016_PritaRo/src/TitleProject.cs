/*
 * Provides a typed, growable list of title objects and the abstract project class built on it,
 * which adds screen format, z-order assignment, XML load and save, and logging. The list keeps its
 * items in an array plus a count and grows by doubling. Every change bumps a version number, and
 * enumerators check that number on each step. Synchronized and read-only wrappers forward calls to
 * a wrapped list. The project is itself that list: loading clears it, reads the root element and
 * fills it through the derived class's DeserializeTitleObject, and saving writes the same
 * attributes back.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;


using PritaRo.TitleProperties;

using SLTOOLKITLib;
using SLTitleHelperLib;
using SLLogDllLib;
using System.Globalization;
using ExtendedInterface.Localization;

namespace PritaRo
{
	/// <summary>
	/// Array-backed list of TitleObjectBase with the non-generic IList, ICollection and IEnumerable
	/// contracts. Items occupy m_array[0..m_count-1]; slots beyond m_count are unused capacity.
	/// </summary>
	[Serializable]
	public class TitleObjectsCollection: System.Collections.IList, System.Collections.ICollection,
		System.Collections.IEnumerable, System.ICloneable
	{
		// #### Enumerator class ####

		private class Enumerator: IEnumerator, ITitleObjectsCollectionEnumerator
		{
			private TitleObjectsCollection m_collection;
			private int m_index;
			/// <summary>
			/// Version of the list taken when the enumerator was created; MoveNext compares it so
			/// that any Add, Insert, Remove, Clear or indexer set made after creation makes the
			/// next step throw.
			/// </summary>
			private int m_version;

			internal Enumerator( TitleObjectsCollection tc )
			{
				m_collection = tc;
				m_index = -1;
				m_version = tc.m_version;
			}

			#region ITitleObjectsCollectionEnumerator Members

			/// <summary>
			/// Reads through the list indexer, so before the first MoveNext (index -1) or after the
			/// end it throws ArgumentOutOfRangeException. It does not check the version itself.
			/// </summary>
			public TitleObjectBase Current
			{
				get
				{
					return m_collection[m_index];
				}
			}

			/// <summary>
			/// Checks for modification first, then advances. For a list of 3 items it returns true
			/// for indexes 0, 1 and 2 and false when the index reaches 3.
			/// </summary>
			public bool MoveNext()
			{
				if( m_version != m_collection.m_version ) 
					throw new InvalidOperationException( "Collection was modified; enumeration operation may not execute." );
				
				m_index ++;
				return ( m_index < m_collection.Count )? true:false;
			}

			/// <summary>
			/// Rewinds to before the first item but keeps the original version snapshot, so a list
			/// changed since creation still makes MoveNext throw.
			/// </summary>
			public void Reset()
			{
				m_index = -1;
			}

			#endregion

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}
		}

		// #### Synchronized Class ####
		private class SyncTitleObjectsCollection: TitleObjectsCollection
		{
			private TitleObjectsCollection m_collection;
			private object m_root;

			/// <summary>
			/// The Tag constructor leaves this object's own array null, so every member that would
			/// touch it is overridden to go to m_collection.
			/// </summary>
			internal SyncTitleObjectsCollection( TitleObjectsCollection list ): base( Tag.Default )
			{
				// All wrapped operations lock on the wrapped list's SyncRoot, so code that locks
				// that same object directly is serialized with this wrapper.
				m_root = list.SyncRoot;
				m_collection = list;
			}

			public override void CopyTo( TitleObjectBase[] array )
			{
				lock( m_root )
				{
					m_collection.CopyTo( array );
				}
			}

			public override void CopyTo( TitleObjectBase[] array, int start )
			{
				lock( m_root )
				{
					m_collection.CopyTo( array, start );
				}
			}

			public override int Count
			{
				get
				{
					lock( m_root )
					{
						return ( m_collection.Count );
					}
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

			public override TitleObjectBase this[ int i ]
			{
				get
				{
					lock( m_root )
					{
						return ( m_collection[ i ] );
					}
				}
				set
				{
					lock( m_root )
					{
						m_collection[ i ] = value;
					}
				}
			}

			public override int Add( TitleObjectBase x )
			{
				lock( m_root )
				{
					return ( m_collection.Add( x ) );
				}
			}

			public override void Clear()
			{
				lock( m_root )
				{
					m_collection.Clear();
				}
			}

			public override bool Contains( TitleObjectBase x )
			{
				lock( m_root )
				{
					return ( m_collection.Contains( x ) );
				}
			}

			public override int IndexOf( TitleObjectBase x )
			{
				lock( m_root )
				{
					return ( m_collection.IndexOf( x ) );
				}
			}

			public override void Insert( int pos, TitleObjectBase x )
			{
				lock( m_root )
				{
					m_collection.Insert( pos, x );
				}
			}

			public override void Remove( TitleObjectBase x )
			{
				lock( m_root )
				{
					m_collection.Remove( x );
				}
			}

			public override void RemoveAt( int pos )
			{
				lock( m_root )
				{
					m_collection.RemoveAt( pos );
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

			/// <summary>
			/// The lock covers only creating the enumerator. Walking it later runs unlocked against
			/// the wrapped list, with the usual version check.
			/// </summary>
			public override ITitleObjectsCollectionEnumerator GetEnumerator()
			{
				lock( m_root )
				{
					return ( m_collection.GetEnumerator() );
				}
			}

			public override int Capacity
			{
				get
				{
					lock( m_root )
					{
						return ( m_collection.Capacity );
					}
				}
				set
				{
					lock( m_root )
					{
						m_collection.Capacity = value;
					}
				}
			}

			public override int AddRange( TitleObjectsCollection x )
			{
				lock( m_root )
				{
					return ( m_collection.AddRange( x ) );
				}
			}

			public override int AddRange( TitleObjectBase[] x )
			{
				lock( m_root )
				{
					return ( m_collection.AddRange( x ) );
				}
			}
		}
		// #### ReadOnly Class ####
		private class ReadOnlyTitleObjectsCollection: TitleObjectsCollection
		{
			private TitleObjectsCollection m_collection;

			/// <summary>
			/// Holds a reference, not a copy, so later changes made through the wrapped list are
			/// visible through this view.
			/// </summary>
			internal ReadOnlyTitleObjectsCollection( TitleObjectsCollection list ): base( Tag.Default )
			{
				m_collection = list;
			}

			public override void CopyTo( TitleObjectBase[] array )
			{
				m_collection.CopyTo( array );
			}

			public override void CopyTo( TitleObjectBase[] array, int start )
			{
				m_collection.CopyTo( array, start );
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

			public override TitleObjectBase this[ int i ]
			{
				get
				{
					return m_collection[i];
				}
				set
				{
                    throw new NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}

			public override int Add( TitleObjectBase x )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override void Clear()
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override bool Contains( TitleObjectBase x )
			{
				return m_collection.Contains( x );
			}

			public override int IndexOf( TitleObjectBase x )
			{
				return m_collection.IndexOf( x );
			}

			public override void Insert( int pos, TitleObjectBase x )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override void Remove( TitleObjectBase x )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override void RemoveAt( int pos )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override bool IsFixedSize
			{
				get
				{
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

			/// <summary>
			/// Returns the wrapped list's enumerator, which throws if the wrapped list is changed
			/// during the walk.
			/// </summary>
			public override ITitleObjectsCollectionEnumerator GetEnumerator()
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
                    throw new NotSupportedException("This is a Read Only Collection and can not be modified");
                }
			}

			public override int AddRange( TitleObjectsCollection x )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }

			public override int AddRange( TitleObjectBase[] x )
			{
                throw new NotSupportedException("This is a Read Only Collection and can not be modified");
            }
		}

		/// <summary>
		/// Starting array size for the parameterless constructor, Clear, and a Capacity set to zero
		/// on an empty list.
		/// </summary>
		private const int DEFAULT_CAPACITY = 4;
		private TitleObjectBase[] m_array;
		/// <summary>
		/// Number of live items. It is also the index where the next Add writes.
		/// </summary>
		private int m_count;

		/// <summary>
		/// Not serialized, so a deserialized list starts again at version 0.
		/// </summary>
		[NonSerialized]
		private int m_version;

		/// <summary>
		/// Marker type that selects the protected constructor used only by the wrapper classes.
		/// </summary>
		protected enum Tag { Default };

		// Syncronized collection
		public static TitleObjectsCollection Synchronized( TitleObjectsCollection list )
		{
			// The returned wrapper shares the given list's storage and locks on its SyncRoot for
			// each call.
			if( list == null )
				throw new ArgumentNullException( "list" );

			return new SyncTitleObjectsCollection( list );
		}

		// readonly collection
		public static TitleObjectsCollection ReadOnly( TitleObjectsCollection list )
		{
			// Writes through the returned view throw NotSupportedException, but the source list
			// stays writable.
			if( list == null )
				throw new ArgumentNullException( "list" );

			return new ReadOnlyTitleObjectsCollection( list );
		}

		// constructors
		public TitleObjectsCollection()
		{
			m_array = new TitleObjectBase [DEFAULT_CAPACITY];
		}

		public TitleObjectsCollection( int capacity )
		{
			m_array = new TitleObjectBase[capacity];
		}

		/// <summary>
		/// Sizes the array exactly to the source count before copying, so AddRange still grows it
		/// because its check uses &gt;=.
		/// </summary>
		public TitleObjectsCollection( TitleObjectsCollection c )
		{
			m_array = new TitleObjectBase[c.Count];
			AddRange( c );
		}

		public TitleObjectsCollection( TitleObjectBase[] a )
		{
			m_array = new TitleObjectBase[a.Length];
			AddRange( a );
		}

		/// <summary>
		/// Leaves the array null for wrappers, which never store items themselves.
		/// </summary>
		protected TitleObjectsCollection( Tag t )
		{
			m_array = null; // We cannot initialize the array: it would defeat the purpose!
		}

		public virtual int Count
		{
			get
			{
				return m_count;
			}
		}

		public virtual void CopyTo( TitleObjectBase[] array )
		{
			this.CopyTo( array, 0 );
		}

		public virtual void CopyTo( TitleObjectBase[] array, int start )
		{
			// GetUpperBound(0)+1 is the array length. With length 10, start 7 and 4 items, 4 > 3,
			// so it throws before anything is copied.
			if( m_count > array.GetUpperBound( 0 ) + 1 - start )
                throw new ArgumentException("Destination array was not long enough.");

			Array.Copy( m_array, 0, array, start, m_count );
		}

		public virtual bool IsSynchronized
		{
			get
			{
				// A plain array reports false, so an unwrapped list reports itself as not
				// synchronized.
				return m_array.IsSynchronized;
			}
		}

		public virtual object SyncRoot
		{
			get
			{
				// The SyncRoot object is the current backing array, which Clear and any Capacity
				// change replace with a new array.
				return m_array.SyncRoot;
			}
		}

		public virtual TitleObjectBase this[ int index ]
		{
			get
			{
				ValidateIndex( index ); // throws
				return m_array[index];
			}
			// Only existing positions can be overwritten; appending goes through Add or Insert.
			set
			{
				ValidateIndex( index ); // throws
				++m_version;
				m_array[index] = value; 
			}
		}

		public virtual int Add( TitleObjectBase item )
		{
			// Grows only when full. For example a full list of 4 doubles to 8 before the write.
			if( m_count == m_array.Length ) 
				EnsureCapacity( m_count + 1 );

			m_array[m_count] = item; 
			m_version ++;

			// Returns the index the item was stored at, then increments the count.
			return m_count++;
		}

		public virtual void Clear()
		{
			++m_version;
			// Drops the old array rather than nulling its slots, so capacity goes back to 4
			// whatever it was.
			m_array = new TitleObjectBase [DEFAULT_CAPACITY];;
			m_count = 0;
		}

		public virtual Object Clone()
		{
			// Shallow copy: the new list's array is sized to Count, so its count equals its array
			// length, and it holds the same item references.
			TitleObjectsCollection tc = new TitleObjectsCollection( Count );
			
			CopyTo( tc.m_array, 0 );
			tc.m_count = tc.m_array.Length;
			tc.m_version = m_version;

			return tc;
		}

		public virtual bool Contains( TitleObjectBase item )
		{
			// Calls Equals on each stored item, comparing it with the argument. Index ordering
			// means the first match wins.
			for( int i = 0; i != m_count; ++ i )
			{
				if( m_array[i].Equals( item ) )
					return true;
			}

			return false;
		}

		public virtual int IndexOf( TitleObjectBase item )
		{
			for( int i = 0; i != m_count; ++ i )
			{
				if( m_array[i].Equals( item ) )
				{
					return i;
				}
			}
			return -1;
		}

		public virtual void Insert( int index, TitleObjectBase item )
		{
			// Allows index == Count, which appends at the end.
			ValidateIndex( index, true );
			if( m_count == m_array.Length ) 
				EnsureCapacity( m_count + 1 );

			if( index < m_count ) 
			{
				// Shifts the tail right by one to open the slot. For example, inserting at 1 in
				// [a,b,c] moves b and c to 2 and 3.
				Array.Copy( m_array, index, m_array, index + 1, m_count - index );
			}

			m_array[index] = item;
			m_count ++;
			m_version ++;
		}

		public virtual void Remove( TitleObjectBase item )
		{
			// Finds the first equal item and throws ArgumentException when none exists, instead of
			// ignoring the call.
			int i = IndexOf( item );
			if( i < 0 )
            {
                throw new ArgumentException("Cannot remove the specified item because it was not found in the specified Collection.");
            }
			++m_version;
			RemoveAt( i );
		}

		public virtual void RemoveAt( int index )
		{
			ValidateIndex( index ); // throws

			// Shrinks the count first so that m_count then points at the last occupied slot, which
			// the shift and clear below rely on.
			m_count --;
			if( index < m_count ) 
			{
				Array.Copy( m_array, index + 1, m_array, index, m_count - index );
			}
			// Create an empty single-element array of the right type and copy it 
			// over the entry we want to erase.
			TitleObjectBase[] temp = new TitleObjectBase[1];
			// Copies a null over the now-unused last slot so the array does not keep a reference
			// to the moved item.
			Array.Copy( temp, 0, m_array, m_count, 1 );
			++m_version;
		}
        public virtual bool IsFixedSize
        {
            get { return false; }
        }
        public virtual bool IsReadOnly
        {
            get { return false; }
        }        
        
        /// <summary>
        /// Typed enumerator contract so callers get TitleObjectBase without casting.
        /// </summary>
        public interface ITitleObjectsCollectionEnumerator 
		{
			TitleObjectBase Current{ get; }
			bool MoveNext();
			void Reset();
		}
        public virtual ITitleObjectsCollectionEnumerator GetEnumerator()
		{
			return new Enumerator( this );
		}

		#region ICollection Members
		/// <summary>
		/// Copies into a typed temporary array first, then into the untyped destination, so the
		/// destination element type only has to accept TitleObjectBase values.
		/// </summary>
		void ICollection.CopyTo( Array array, int start )
		{
			TitleObjectBase[] items = new TitleObjectBase[Count];
			CopyTo( items, 0 );
			Array.Copy( items, 0, array, start, items.Length );
		}
		#endregion ICollection

		#region IList Members
		/// <summary>
		/// The object-based members cast to TitleObjectBase, so passing any other type throws
		/// InvalidCastException.
		/// </summary>
		object IList.this[int i]
		{
			get
			{
				return this[i];
			}
			set
			{
                this[ i ] = (TitleObjectBase)value;
			}
		}

		int IList.Add( object x )
		{
			return this.Add((TitleObjectBase)x);
		}

		bool IList.Contains( object x )
		{
			return this.Contains((TitleObjectBase)x);
		}

		int IList.IndexOf(object x)
		{
			return this.IndexOf((TitleObjectBase)x);
		}

		void IList.Insert(int pos, object x)
		{
			this.Insert(pos, (TitleObjectBase)x);
		}

		void IList.Remove(object x)
		{
			this.Remove((TitleObjectBase)x);
		}

		void IList.RemoveAt( int pos )
		{
            this.RemoveAt(pos);
        }
		#endregion IList

		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator()
		{
			// The cast works because every GetEnumerator override here returns an Enumerator,
			// which also implements IEnumerator.
			return (IEnumerator)this.GetEnumerator();
		}
		#endregion IEnumerable

		#region different members

		public virtual int Capacity
		{
			get
			{
				return m_array.Length;
			}
			set
			{
				// Never shrinks below the item count. For example, setting 2 on a list of 5 gives
				// capacity 5.
				if( value < m_count ) 
					value = m_count;

				if( value != m_array.Length ) 
				{
					// A zero request can reach here only on an empty list, and it gives a new
					// 4-slot array rather than an empty one.
					if( value > 0 )
					{
						TitleObjectBase[] newArray = new TitleObjectBase[value];
						Array.Copy( m_array, newArray, m_count );
						m_array = newArray;
					}
					else
					{
						m_array = new TitleObjectBase[ DEFAULT_CAPACITY ];
					}
				}
			}
		}

		public virtual int AddRange( TitleObjectsCollection x )
		{
			// Grows before copying, because CopyTo into m_array would throw if there were no room.
			if( m_count + x.Count >= m_array.Length )
				EnsureCapacity( m_count + x.Count );

			// The source's CopyTo checks the room left after m_count, which EnsureCapacity has
			// just secured.
			x.CopyTo( m_array, m_count );
			m_count += x.Count;
			m_version ++;

			return m_count;
		}

		public virtual int AddRange( TitleObjectBase[] x )
		{
			if( m_count + x.Length >= m_array.Length )
				EnsureCapacity( m_count + x.Length );

			Array.Copy( x, 0, m_array, m_count, x.Length );
			m_count += x.Length;
			m_version ++;

			return m_count;
		}

		public virtual void TrimToSize()
		{
			// On an empty list this sets capacity to 4, not 0, because of the Capacity setter's
			// zero case.
			this.Capacity = m_count;
		}
		#endregion different members

		#region Internal Implementation

		private void ValidateIndex( int i )
		{
			ValidateIndex( i, false );
		}

		private void ValidateIndex( int i, bool allowEqualEnd )
		{
			// With 3 items the valid range is 0 to 2, or 0 to 3 when allowEqualEnd is true as
			// Insert uses it.
			int max = ( allowEqualEnd )? ( m_count ) : (m_count - 1);
			if( i < 0 || i > max )
                throw new ArgumentOutOfRangeException( "Index was out of range.  Must be non-negative and less than the size of the collection.", (Object)i, "Specified argument was out of the range of valid values.");
		}

		private void EnsureCapacity( int min )
		{
			// Doubles the array, or uses 4 when it is empty, then takes the required minimum if
			// that is larger. With length 4, adding 10 items to 3 gives 8 < 13, so the new
			// capacity is 13.
			int newCapacity = ( ( m_array.Length == 0 )? DEFAULT_CAPACITY : m_array.Length * 2 );
			if( newCapacity < min ) 
				newCapacity = min;

			this.Capacity = newCapacity;
		}
		#endregion




    }
	#region Project Base Class
	public abstract partial class TitleProjectBase : TitleObjectsCollection, IDisposable
	{
        /// <summary>
        /// Root element name. LoadFromStream searches for it and Serialize writes it.
        /// </summary>
        private const string strRootNode = "TitleProject";
        public const string strCountXMLAttr = "count";
        public const string strSizeXMLAttr = "size";
        public const string strNameXMLAttr = "name";

        /// <summary>
        /// This member must be true if the object has been disposed.
        /// </summary>
        protected bool disposed;

	    /// <summary>
	    /// Backs Standard. Its setter also sets screen size and frame rate.
	    /// </summary>
	    private ExtendedInterface.TV.EStandard standart;

		// Maximum of the object ZOrderBase
		private int _lastZOrderBase;

		#region constructor, destructor, and dispose
        public TitleProjectBase() { }

		public void Dispose()
		{
			//Call helper method to dispose the unmanaged resources
			Dispose(true);
			//Take this object off the finalization queue and prevent finalization code from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clears the items only when called from Dispose(), not from the finalizer. The flag is
		/// set on every call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			//Check to see if Dispose has already been called. 

			if (!this.disposed)
			{
				// If disposing equals true then it's called by user code (explicitly or via using).
				if (disposing)
				{
					// Items is this object, so this runs the overridden Clear, which disposes
					// every contained object.
					Items.Clear();
				}
			}
			disposed = true;     
		}
        ~TitleProjectBase()
        {
            Dispose(false);
        }

		#endregion

		private string fileName = "";
		private string _name = "Untitled";
        /// <summary>
        /// Defaults match the PAL 720x576 format at 25 frames per second until Standard or
        /// ScreenSize is set.
        /// </summary>
        private Size	_screenSize = new Size( 720, 576 );

        private Double	_frameRate = 25;

        private TitleLog _titleLog = new TitleLog();

		/// <summary>
		/// Returns this same object, so adding through Items changes the project itself.
		/// </summary>
		public TitleObjectsCollection Items { get { return this; } }

		#region ITitleCommonProject Members																					
        public String GetDefaultName()
        {
            return LocStringsResource.Untitled;
        }
		[DefaultValue( "" )]
		[Browsable( false )]
		public virtual string FileName
		{
			get
			{
				return fileName;
			}
			// A non-empty path also renames the project to its file name without extension, for
			// example Intro.prj gives Intro. An empty or null path leaves the name alone.
			set
			{
				fileName = value;
				if( String.IsNullOrEmpty( fileName ) == false )
				{
					Name = Path.GetFileNameWithoutExtension( fileName );
				}
			}
		}

		[Browsable( false )]
		public virtual string Name
		{
			get
			{
				return _name;
			}
			// Also updates the log source so later log entries carry the new name.
			set
			{
				_name = value;
                TitleLog.SetSource( _name );
            }
		}

		[Browsable( false )]
		public virtual Size GridSize
		{
			get
			{
				// Fixed at 16 by 2 regardless of the screen size.
				return new Size( 16, 2 );
			}
		}

		[Browsable( false )]
		public virtual Size ScreenSize
		{
			get
			{
				return _screenSize;
			}
			set
			{
				_screenSize = value;
			}
		}

		[Browsable( false )]
		public int DX
		{
			get
			{
				return ScreenSize.Width;
			}
		}

		[Browsable( false )]
		public int DY
		{
			get
			{
				return ScreenSize.Height;
			}
		}

		[Browsable( false )]
		public virtual ExtendedInterface.TV.EStandard Standard 
		{
			get
			{
				return standart;
			}
			// Each listed format sets its screen size and frame rate. Any other value, such as
			// Custom, only stores the value and leaves size and rate unchanged.
			set
			{
				standart = value;
				switch( standart )
				{
					case ExtendedInterface.TV.EStandard.PAL720x576:
						ScreenSize = new Size( 720, 576 );
						FrameRate = 25;
						break;
					case ExtendedInterface.TV.EStandard.NTSC720x480:
						ScreenSize = new Size( 720, 480 );
						FrameRate = 29.97;
						break;
					case ExtendedInterface.TV.EStandard.PALHALF352x576:
						ScreenSize = new Size( 352, 576 );
						FrameRate = 25;
						break;
					case ExtendedInterface.TV.EStandard.NTSCHALF352x480:
						ScreenSize = new Size( 352, 480 );
						FrameRate = 29.97;
						break;
				}
			}
		}

        [Browsable(false)]
        public virtual Double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                _frameRate = value;
            }
        }

		#endregion

		// Z-Order methods
		public virtual int LastZOrderBase
		{
			get
			{
				return _lastZOrderBase;
			}
		}

		protected virtual void ResetZOrderBase()
		{
			_lastZOrderBase = ZOrderBase;
		}

        // Step between automatically assigned zOrderBase values
        private const int MaxZOrderDif = 100;

		/// <summary>
		/// Rejects a value lying strictly within 50 of any object's non-zero ZOrderBase. For an
		/// object at 200, values 151 through 249 are rejected and 150 and 250 are accepted. Objects
		/// with ZOrderBase 0 never block anything.
		/// </summary>
		public bool CheckUniqueZOrder( int zOrder )
		{
            foreach( TitleObjectBase obj in Items )
            {
                int val = obj.ZOrderBase;
                // zero is a correct z-order, and may be used for unlimited number of objects. 
                // So we not check it.
                if( val != 0 && zOrder > (val - MaxZOrderDif / 2) && zOrder < (val + MaxZOrderDif / 2) )
                    return false;
            }
			return true;
		}

		/// <summary>
		/// Steps by ZOrderIncrement until the candidate is clear of every object, returns it, and
		/// moves one more step so the next call starts past the value just given out.
		/// </summary>
		public virtual int GetZOrderBaseAuto()
		{
			while( !CheckUniqueZOrder( _lastZOrderBase ) )
				_lastZOrderBase += ZOrderIncrement;
			
			int newZOrder = _lastZOrderBase;

			_lastZOrderBase += ZOrderIncrement;

			return newZOrder;
		}

		/// <summary>
		/// Throws a localized SLException when the target's dimensions differ from the project's
		/// screen size. On success it resets the z-order counter for this session.
		/// </summary>
		public virtual void Init( ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder )
		{
			CTargetParams	targetParams = iTitleTarget.GetTargetParams();
			if( targetParams.m_DX != DX || targetParams.m_DY != DY )
            {
                LocalizationManager localizationManager = LocalizationManager.Inst;
                String strText = localizationManager.Format(typeof(TitleProjectBase), "InvalidTargetParam", Environment.NewLine, DX, DY, targetParams.m_DX, targetParams.m_DY);
                throw new SLException(TitleLog, strText, unchecked((int)0x80004005));                
            }

			// Reset runs only after the size check passes, so a failed Init leaves the counter as
			// it was.
			ResetZOrderBase();
		}

        /// <summary>
        /// Checks, whether unique name.
        /// </summary>
        /// <param name="name">Name for check.</param>
        /// <param name="region">Region, in which name will to check.</param>
        /// <returns><b>true</b>, if name unique, elsewhere <b>false</b>.</returns>
        public virtual bool IsUniqueName(string name, TitleRegionBase region)
        {
            // Always reports the name as unique here. A derived class can override it.
            return true;
        }

        /// <summary>
        /// Checks, whether unique name.
        /// </summary>
        /// <param name="name">Name for check.</param>
        /// <returns><b>true</b>, if name unique, elseif <b>false</b>.</returns>
        public virtual bool IsUniqueObjectName(string name, TitleObjectBase titleObject)
        {
            foreach( TitleObjectBase obj in Items )
            {
                if (obj.Name == name) // equals
                {
                    // A matching name only counts as a clash when it belongs to an object other
                    // than titleObject. With a null titleObject every match counts.
                    if (titleObject == null || !ReferenceEquals(obj, titleObject))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

		/// <summary>
		/// Always false here, and the setter ignores its value.
		/// </summary>
		public virtual bool Preview
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		// Overridden from TitleObjectsCollection to dispose of all TitleObjects inside the Project
		public override void Clear()
		{
			// Each object is disposed before the base list releases its array, so no contained
			// object is dropped undisposed.
			foreach( TitleObjectBase obj in Items )
			{
				obj.Dispose();
			}
			
            // After the list is emptied, the region naming counter and the z-order counter both
            // start again, so a reloaded project gets fresh numbers.
            base.Clear();

			// Reset unique naming numbers
            TitleRegionBase.ResetCount();
			
			// reset ZOrderBase
			_lastZOrderBase = 0;
		}

		public static string GetProjectExtension()
		{
			return LocalizationManager.Inst.GetString( typeof( TitleObjectBase ), "ProjectExtension" );
		}

		/// <summary>
		/// Expects the reader positioned on the root element. It reads the name, count and size
		/// attributes, then each child region, and checks the count at the end.
		/// </summary>
		public void Deserialize( XmlTextReader reader )
		{
			try
			{
				if( reader[ strNameXMLAttr ] != null )
				{
                    string projectName = reader[strNameXMLAttr];
					// A default-style name is replaced by the destination file's name without
					// extension when one is set, so a new project takes its output file's name.
					if( projectName.StartsWith( GetDefaultName() ) || projectName.StartsWith( "Untitled" ) )
					{
						if( !String.IsNullOrEmpty( TitlePropertySpecFileName.DestinationFileName ) )
						{
							projectName = Path.GetFileNameWithoutExtension( TitlePropertySpecFileName.DestinationFileName );
						}
					}
                    Name = projectName;
				}

                // Pushes the final name to the logger, because setting Name alone only runs when
                // the attribute exists.
                if (TitleLog.ISLLogging != null)
				{
                    TitleLog.ISLLogging.SetSource(Name);
				}
				int		regionsCount = -1;
                if( reader[ strCountXMLAttr ] == null )
                {
                    LocalizationManager localizationManager = LocalizationManager.Inst;
                    String strText = localizationManager.Format(typeof(TitleProjectBase), "XMLAttributeIsMissing", strCountXMLAttr, strRootNode);
                    throw new SLXmlException(this.TitleLog, strText, null, reader.LineNumber, reader.LinePosition);
                }
                else
                {
                    // A non-numeric or out-of-range count throws FormatException or
                    // OverflowException, which LoadFromStream turns into SLXmlException with the
                    // reader position.
                    regionsCount = int.Parse(reader[strCountXMLAttr], NumberStyles.Integer);
                }
				if( reader[ strSizeXMLAttr ] == null )
                {
                    LocalizationManager localizationManager = LocalizationManager.Inst;
                    String strText = localizationManager.Format(typeof(TitleProjectBase), "XMLAttributeIsMissing", strSizeXMLAttr, strRootNode);
                    throw new SLXmlException(this.TitleLog, strText, null, reader.LineNumber, reader.LinePosition);
                }

				SizeConverter sizeConverter = new SizeConverter();
				// The size is parsed invariantly, so it matches what Serialize writes, for example
				// "720, 576".
				Size		projectSize = (Size)sizeConverter.ConvertFromInvariantString( reader[ strSizeXMLAttr ] );
				if( projectSize.Width == 720 && projectSize.Height == 576 )
				{
					Standard = ExtendedInterface.TV.EStandard.PAL720x576;
				}
				else if( projectSize.Width == 720 && projectSize.Height == 480 )
				{
					Standard = ExtendedInterface.TV.EStandard.NTSC720x480;
				}
				else if( projectSize.Width == 352 && projectSize.Height == 576 )
				{
					Standard = ExtendedInterface.TV.EStandard.PALHALF352x576;
				}
				else if( projectSize.Width == 352 && projectSize.Height == 480 )
				{
					Standard = ExtendedInterface.TV.EStandard.NTSCHALF352x480;
				}
				else
				{
					// Custom has no case in the Standard setter, so the size from the file and 25
					// fps are set here explicitly.
					Standard = ExtendedInterface.TV.EStandard.Custom;
					ScreenSize = projectSize;
					FrameRate = 25;
				}

				// The root's depth marks the end: the next node read at that depth is the root's
				// end tag, and the loop stops there.
				int			curDepth = reader.Depth;
				int			readedRegionsCount = 0;

				while( reader.Read() )
				{
					if( reader.Depth == curDepth )
					{
						break;
					}
					// Each node named Regions is handed to the derived class, which reads it into
					// one object that is appended in file order.
					if( reader.Name == "Regions" )
					{
						Items.Add( DeserializeTitleObject( reader ) );
						++ readedRegionsCount;
					}
				}

                // The declared count must match the regions actually read, so a file with 3
                // declared and 2 present is rejected.
                if (regionsCount != readedRegionsCount)
                {
                    LocalizationManager localizationManager = LocalizationManager.Inst;
                    String strText = localizationManager.Format(typeof(TitleProjectBase), "XMLAttributeCountWrong", strCountXMLAttr, strRootNode);
                    throw new SLXmlException(this.TitleLog, strText, null, reader.LineNumber, reader.LinePosition);
                }
			}
			catch( SLXmlException )
			{
				// Rethrown unchanged so it is not wrapped a second time by the XmlException
				// handler below.
				throw;
			}
			catch( XmlException ex )
			{
				throw new SLXmlException( this.TitleLog, ex );
			}
		}

		/// <summary>
		/// Empties and disposes the current contents first, so a failed load leaves the project
		/// empty rather than as it was.
		/// </summary>
		public virtual void LoadFromStream( Stream stream )
		{
			Clear();

			XmlTextReader	reader = null;
			try
			{
				reader = new XmlTextReader( stream );
				// With no resolver, no external DTDs or entities are fetched while reading.
				reader.XmlResolver = null;

				try
				{
					while( reader.Read() )
					{
						if( reader.NodeType == XmlNodeType.Element &&
							reader.Name == strRootNode )
						{
							Deserialize( reader );
							break;
						}
					}

					// Also covers a stream without a root element, because the loop then ends with
					// nothing added.
					if( Items.Count == 0 )
					{
						throw new SLXmlException( this.TitleLog, LocalizationManager.Inst.GetString( typeof( TitleObjectBase ), "BadProjectFile" ) );
					}
				}
				catch( FormatException ex )
				{
					// Conversion errors are reported as XML errors carrying the reader's line and
					// column.
					throw new SLXmlException( this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition );
				}
				catch( OverflowException ex )
				{
					throw new SLXmlException( this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition );
				}
			}
			finally
			{
				if( reader != null )
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Writes the count equal to the items written, which is the figure Deserialize checks
		/// against the regions it reads back.
		/// </summary>
		public void Serialize( XmlWriter xmlWr )
		{
			xmlWr.WriteStartElement( strRootNode );
			xmlWr.WriteAttributeString( strCountXMLAttr, Items.Count.ToString() );
			SizeConverter	sizeConverter = new SizeConverter();						
			// Invariant conversion keeps the size text independent of the current culture.
			xmlWr.WriteAttributeString( strSizeXMLAttr, sizeConverter.ConvertToInvariantString( ScreenSize ) );
			xmlWr.WriteAttributeString( strNameXMLAttr, Name );

			foreach( TitleObjectBase obj in Items )
			{
				obj.Serialize( xmlWr, false );
			}
			
			xmlWr.WriteEndElement();
		}

		/// <summary>
		/// Only objects with more than one element save a task, each using the given root file
		/// name.
		/// </summary>
		public void SaveTasks( string rootFileName )
		{
			foreach( TitleObjectBase obj in Items )
			{
				if( obj.Count > 1 )
				{
					obj.SaveTask( rootFileName );
				}
			}
		}

		public virtual void SaveToStream( Stream stream, bool saveTasks, string fileName )
		{
			XmlTextWriter	wr = null;

			try
			{
				// Writes UTF-16 with 4-space indentation and a standalone declaration.
				wr = new XmlTextWriter( stream, Encoding.Unicode);
				wr.Formatting = Formatting.Indented;
				wr.Indentation = 4;
				wr.WriteStartDocument( true );
				Serialize( wr );
				wr.WriteEndDocument();
			}
			finally
			{
				if( wr != null )
				{
					wr.Flush();
					// Flushing first makes the stream length include all written bytes before a
					// memory stream's capacity is cut to that length.
					if( stream is MemoryStream )
					{
						( (MemoryStream)stream ).Capacity = (int)stream.Length;
					}
					wr.Close();
				}
			}

			// Tasks are saved only after the XML is written, and only when asked for with a
			// non-empty file name.
			if( saveTasks )
			{
				if( fileName != null && fileName != string.Empty )
				{
					SaveTasks( fileName );
				}
			}
		}

        public TitleLog TitleLog { get { return _titleLog; } }
        /// <summary>
        /// Attaches the given logger to the project under its current name, then passes the
        /// project's wrapper logger to every contained object.
        /// </summary>
        public void SetLogginObjectInternal(object iUnknown)
        {
            TitleLog.SetLogObject(iUnknown, Name);

            foreach (TitleObjectBase titleObject in Items)
            {
                titleObject.SetLogObjectInternal(TitleLog.ISLLogging);
            }
        }
        protected void ClearLogObjectInternal()
        {
            TitleLog.ClearLogObject();
        }

        /// <summary>
        /// Abstract method that must deserialize a typed TitleObject.
        /// </summary>
        /// <param name="reader">XML reader that contains current node, that must be deserialized.</param>
        protected abstract TitleObjectBase DeserializeTitleObject(XmlTextReader reader);

        /// <summary>
        /// External wrapper CLSID.
        /// The CLSID should be same for Title32 and Title64, so we used one constant it project.
        /// </summary>
        public static Guid CLSID_ExternalWrapper = new Guid("{d27763c6-4eeb-4d3a-b982-89e54075afdf}");
 	}
    #endregion

    public partial class TitleLog
    {
        /// <summary>
        /// Wrapper logger owned by this object. It forwards to the parent logger given to
        /// SetLogObject.
        /// </summary>
        protected ISLLSLogging   _iSLLogging;

        public TitleLog()
        {
        }
        /// <summary>
        /// Setting the property is the same as SetLogObject with the fixed source "TitleLog".
        /// </summary>
        public ISLLSLogging ISLLogging { get { return _iSLLogging; } set { SetLogObject(value, "TitleLog"); } }
        /// <summary>
        /// An argument that is not an ISLLSLogging, including null, detaches logging altogether.
        /// Otherwise the wrapper is created once and reused, and only its parent and source change.
        /// </summary>
        public void SetLogObject(Object iUnknown, String source)
        {
            ISLLSLogging iSLLogging = iUnknown as ISLLSLogging;
            if (iSLLogging == null)
            {
                ClearLogObject();
                return;
            }

            if (_iSLLogging == null)
            {
                _iSLLogging = (ISLLSLogging)new SLLSLogging();
            }
            _iSLLogging.SetParent(iSLLogging);
            _iSLLogging.SetSource(source);
            iSLLogging = null;
        }
        public void SetSource(String source)
        {
            if (_iSLLogging != null)
            {
                _iSLLogging.SetSource(source);
            }
        }
        public void ClearLogObject()
        {
            if (_iSLLogging != null)
            {
                // Releases the COM reference only when the wrapper really is a COM object, then
                // drops it so later traces do nothing.
                if (System.Runtime.InteropServices.Marshal.IsComObject(_iSLLogging)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_iSLLogging);
                _iSLLogging = null;
            }
        }
        /// <summary>
        /// Does nothing when no logger is attached, so tracing is always safe to call. The helpers
        /// below differ only in the type string.
        /// </summary>
        public void Trace(String type, String msg)
        {
            if (_iSLLogging != null)
            {
                _iSLLogging.Log(type, msg);
            }
        }
        public void TraceState(String msg)
        {
            this.Trace("TitleState", msg);
        }
        public void TraceDebug(String msg)
        {
            this.Trace("TitleDebug", msg);
        }
        public void TraceError(String msg)
        {
            this.Trace("TitleError", msg);
        }
        public void TraceWarning(String msg)
        {
            this.Trace("TitleWarning", msg);
        }
    }
}
