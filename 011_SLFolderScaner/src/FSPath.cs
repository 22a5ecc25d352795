/*
 * Wraps an absolute path in a value type whose trailing directory separator marks it as a folder.
 * The factories normalise input with Path.GetFullPath and add or strip that separator, while
 * Create reads attributes from disk to choose. Equality, ordering and hashing ignore case, and
 * IsChildOf and FindCommonParent compare paths as case-insensitive prefixes ending at a separator.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace SLFolderScaner
{
	[DebuggerDisplay ("{InvariantValue}")]
	public struct FSPath : IEquatable<FSPath>, IComparable<FSPath>
	{
		/// <summary>
		/// Holds a null value, as does default(FSPath), and IsDirectory reports false for it.
		/// </summary>
		public static readonly FSPath Empty;
		private string _value;
		static FSPath ()
		{
			Empty._value = null;
		}

		public static FSPath CreateFolderPath (string path)
		{
			{
				path=Path.GetFullPath (path);
				// The trailing separator is the folder marker that IsDirectory and IsChildOf rely
				// on, so C:\data becomes C:\data\.
				if (path [path.Length - 1] != Path.DirectorySeparatorChar)
					path = path + Path.DirectorySeparatorChar;
			}
			return new FSPath (path);
		}
		public static FSPath CreateFilePath (string path)
		{
			{
				path = Path.GetFullPath (path);
				// Stripping the separator keeps IsDirectory false for file paths.
				if (path [path.Length - 1] == Path.DirectorySeparatorChar)
					path = path.Remove (path.Length - 1);
			}
			return new FSPath (path);
		}
		public static FSPath Create (string path)
		{
			FileAttributes attrs;
			{
				path=Path.GetFullPath (path);
				// GetAttributes throws if nothing exists at the path, so Create needs an existing
				// entry.
				attrs = File.GetAttributes (path);
			}
			if ((attrs & FileAttributes.Device) != 0)
				throw new ArgumentException ("Can't be device.");

			if ((attrs & FileAttributes.Directory) != 0) {
				path = new DirectoryInfo (path).FullName;
				if (path [path.Length - 1] != Path.DirectorySeparatorChar) 
					path = path + Path.DirectorySeparatorChar;
			}
			return new FSPath (path);
		}

		FSPath (string value)
		{
			_value = value;
		}

		public bool IsDirectory {
			get {
				return _value != null && _value [_value.Length - 1] == Path.DirectorySeparatorChar;
			}
		}
		public string Value {
			get {
				return _value;
			}
		}
		public string InvariantValue {
			get {
				return _value.ToLowerInvariant ();
			}
		}
		public FileAttributes FileAttributes {
			get {
				try {
					return File.GetAttributes (_value);
				} catch {
					// Any failure, such as a missing file, yields no attributes instead of an
					// exception.
					return (FileAttributes)0;
				}
			}
		}
		public bool Equals (FSPath other)
		{
			return 0 == CompareTo (other);
		}
		public override bool Equals (object obj)
		{
			return obj is FSPath && Equals ((FSPath)obj);
		}
		public override int GetHashCode ()
		{
			return _value == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode (_value);
		}
		public int CompareTo (FSPath other)
		{
			// Ignores case, so C:\A and c:\a are equal; a null value sorts before any path, and
			// two nulls are equal.
			return String.Compare (_value, other._value, true);
		}
		public static int Compare (string path1, string path2)
		{
			return String.Compare (path1, path2, true);
		}

		public bool IsChildOf (FSPath path)
		{
			if (_value == null)
				throw new InvalidOperationException ("Path is empty.");
			if (path._value == null)
				throw new ArgumentException ("Path can not be empty", "path");
			Int32 n = path._value.Length;
			if (path._value [n - 1] != Path.DirectorySeparatorChar)
				throw new ArgumentException ("Path must be a directory", "path");
			// Compares only the first n characters, so C:\data\x.txt is a child of C:\data\, but
			// C:\database is not, because its eighth character is not the separator; a folder
			// counts as its own child.
			return 0 == String.Compare (_value, 0, path._value, 0, n, true);
		}
		/// <summary>
		/// Find common parrent directory. Both directories must also be canonical directories.
		/// </summary>
		public static FSPath FindCommonParent (FSPath path1, FSPath path2)
		{
			if (path1._value == null)
				throw new ArgumentException ("Path can not be empty.", "path1");

			if (path2._value == null)
				throw new ArgumentException ("Path can not be empty.", "path2");

			int lastIndexOfDirectorySeperator = -1;
			int n=Math.Min(path1._value.Length,path2._value.Length);
			for (int i = 0; i < n; i++) 
			{
				// Walks the shared case-insensitive prefix and remembers the last separator inside
				// it: for C:\a\b\x and C:\a\c\ the mismatch is at index 5 and the last separator
				// at 4, giving c:\a\.
				if (String.Compare (path1._value, i, path2._value, i, 1, true) != 0)
					break;
				if (path1._value [i] == Path.DirectorySeparatorChar)
					lastIndexOfDirectorySeperator = i;

			}
			if (lastIndexOfDirectorySeperator < 0)
				return FSPath.Empty;
			FSPath result;
			result._value = path1._value.Substring (0, lastIndexOfDirectorySeperator + 1)
				.ToLowerInvariant ();
			return result;
		}

	}

}
