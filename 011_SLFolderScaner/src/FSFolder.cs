using System.IO;

namespace SLFolderScaner
{
	/// <summary>
	/// A folder known to a processing folder: the watched folder itself (owner null: it owns itself)
	/// or one of its subfolders.
	/// </summary>
	public class FSFolder : IFSEntry, @internal.@private.IFSEntryHelper
	{
		private readonly ProcessingFolder _owner;
		private readonly FSPath _path;
		private bool _exists;
		private bool _isAlive = true;

		internal FSFolder( ProcessingFolder owner, string path )
		{
			_owner = owner ?? this as ProcessingFolder;
			_path = FSPath.CreateFolderPath( path );
			_exists = Directory.Exists( _path.Value );
		}

		internal FSFolder( ProcessingFolder owner, DirectoryInfo directory )
			: this( owner, directory.FullName )
		{
		}

		internal virtual FolderProcessingMode ProcessingMode
		{
			get { return _owner.ProcessingMode; }
		}

		public FSPath Path
		{
			get { return _path; }
		}

		public string FullName
		{
			get { return _path.Value; }
		}

		public ProcessingFolder Owner
		{
			get { return _owner; }
		}

		public bool IsAlive
		{
			get { return _isAlive; }
		}

		/// <summary>
		/// Looks at the disk on every read and tells OnExistsChanged when the answer changed.
		/// </summary>
		public bool Exists
		{
			get
			{
				bool exists = Directory.Exists( _path.Value );
				if ( exists != _exists )
				{
					_exists = exists;
					OnExistsChanged();
				}
				return exists;
			}
		}

		protected virtual void OnExistsChanged()
		{
		}

		internal FileSystemInfo[] GetFileSystemInfos()
		{
			return new DirectoryInfo( _path.Value ).GetFileSystemInfos();
		}

		void @internal.@private.IFSEntryHelper.markAsDeleted()
		{
			_isAlive = false;
		}
	}
}
