/*
 * An exception that carries an integer error code with its message and optional inner exception,
 * exposed read-only through ErrorCode.
 */
using System;
namespace SLFolderScaner
{
	public class FileProcessingException : Exception
	{
		/// <summary>
		/// Hidden from debugger views, so the ErrorCode property shows the value once.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int errorCode;

		public FileProcessingException(int errorCode, string message) : this(errorCode, message, null)
		{
		}

		public FileProcessingException(int errorCode, string message, Exception innerException) : base(message, innerException)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}
	}
}
