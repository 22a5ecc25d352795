using System;
using System.Collections.Generic;

namespace SLFolderScaner
{
	/// <summary>
	/// The folders and files known to one processing folder, looked up by full path (case ignored).
	/// The listener hears of every entry the list drops.
	/// </summary>
	internal class FSEList
	{
		private readonly IFSEListListener _listener;
		private readonly Dictionary<string, IFSEntry> _entries = new Dictionary<string, IFSEntry>( StringComparer.OrdinalIgnoreCase );
		private int _fileCount;

		public FSEList( IFSEListListener listener )
		{
			_listener = listener;
		}

		public int FileCount
		{
			get { return _fileCount; }
		}

		public IFSEntry Find( string fullName )
		{
			IFSEntry entry;
			_entries.TryGetValue( key( fullName ), out entry );
			return entry;
		}

		public void Append( IFSEntry entry )
		{
			_entries.Add( key( entry.FullName ), entry );
			if ( entry is FSFile )
				++_fileCount;
		}

		/// <summary>
		/// A folder is found with or without its closing separator.
		/// </summary>
		private static string key( string fullName )
		{
			return fullName.TrimEnd( System.IO.Path.DirectorySeparatorChar );
		}

		public void Clear()
		{
			List<IFSEntry> dropped = new List<IFSEntry>( _entries.Values );
			_entries.Clear();
			_fileCount = 0;
			foreach ( IFSEntry entry in dropped )
				_listener.OnEntryRemoved( entry );
		}
	}
}
