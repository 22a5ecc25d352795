/*
 * The contract a file processor implements: checks on a path and extension, then a run whose state
 * is an untyped object returned by Start and taken back by GetProgress, Stop and Close.
 */
using System.IO;

namespace SLFolderScaner {
	public interface IFileContentProcessor
	{
		bool IsFileSuitable(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger);
		bool CheckFileForProcessing(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger);
		object Start(TextWriter logWriter, string fullPath);
		/// <summary>
		/// The bool result comes with a percentage and an error message as out values.
		/// </summary>
		bool GetProgress(TextWriter logWriter, object context, out byte percentage, out string errorMessage);
		void Stop(TextWriter logWriter, object context);
		void Close(TextWriter logWriter, object context, WriteLogMode logMode);
	}

	/// <summary>
	/// Log sink with two WriteEntry overloads, one of which also takes an exception.
	/// </summary>
	public interface ILogger {
		void WriteEntry(LogEventType eventType, string message, System.Exception exception);
		void WriteEntry(LogEventType eventType, string message);
	}
}
