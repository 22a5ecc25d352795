/*
 * Enums for log entry severity and for the logging level Close is given.
 */
namespace SLFolderScaner
{
	public enum LogEventType
	{
		Information,
		Warning,
		Error
	}

	public enum WriteLogMode
	{
		None,
		LogNormal,
		LogExtras
	}
}
