/*
 * Exception that carries an integer error code with its message and optional inner exception; the
 * code is set only at construction and read through ErrorCode.
 */
using System;

namespace SLFolderScaner
{
	public class FileProcessingException : Exception
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int errorCode;

		/// <summary>
		/// Passes a null inner exception to the full constructor.
		/// </summary>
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
