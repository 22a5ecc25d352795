/*
 * Exceptions that write their own message to a title log as soon as they are constructed, as a
 * warning or an error depending on the error code, plus a COMException wrapper that copies another
 * exception's message and sets a fixed HResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PritaRo
{
	public class SLException : ExternalException
	{
		private void trace(TitleLog titleLog)
		{
			if (titleLog != null)
			{
				// Positive codes and this one negative code are logged as warnings; zero and every
				// other negative code are logged as errors.
				if (ErrorCode > 0 || ErrorCode == WarningBox.HWarningResult)
				{
					titleLog.TraceWarning(Message);
				}
				else
				{
					titleLog.TraceError(Message);
				}
			}
		}

		public SLException (TitleLog titleLog, string message, int errorCode)
			: base (message, errorCode)
		{
			trace(titleLog);
		}

		public SLException (TitleLog titleLog, string message, Exception innerException)
			: base (message, innerException)
		{
			trace(titleLog);
		}
	}

	public class SLExceptionCreateRegion : SLException
	{

		public SLExceptionCreateRegion(TitleLog titleLog, string message, int errorCode)
			: base (titleLog, message, errorCode)
		{}

		public SLExceptionCreateRegion(TitleLog titleLog, string message, Exception innerException)
			: base (titleLog, message, innerException)
		{}

	}

	public class ProcessedException : COMException 
	{
		public ProcessedException(Exception inner)
			: base(inner.Message, inner)
		{
			HResult = unchecked((int)0x81234567);
		}
	}
}
