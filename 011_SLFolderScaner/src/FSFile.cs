using System.IO;

namespace SLFolderScaner
{
	/// <summary>
	/// A file found in a processing folder or one of its subfolders.
	/// </summary>
	internal class FSFile : IFSEntry, @internal.@private.IFSEntryHelper
	{
		private readonly ProcessingFolder _owner;
		private readonly FSPath _path;
		private bool _isAlive = true;

		internal FSFile( ProcessingFolder owner, FileInfo file )
		{
			_owner = owner;
			_path = FSPath.CreateFilePath( file.FullName );
		}

		public FSPath Path
		{
			get { return _path; }
		}

		public string FullName
		{
			get { return _path.Value; }
		}

		/// <summary>
		/// The path below the processing folder, e.g. "sub/a.wav".
		/// </summary>
		public string RelativePath
		{
			get
			{
				string root = _owner.FullName;
				return _path.Value.StartsWith( root, System.StringComparison.OrdinalIgnoreCase )
					? _path.Value.Substring( root.Length )
					: _path.Value;
			}
		}

		public ProcessingFolder Owner
		{
			get { return _owner; }
		}

		public bool Exists
		{
			get { return File.Exists( _path.Value ); }
		}

		public bool IsAlive
		{
			get { return _isAlive; }
		}

		void @internal.@private.IFSEntryHelper.markAsDeleted()
		{
			_isAlive = false;
		}
	}
}
