namespace SLFolderScaner
{
	/// <summary>
	/// Тип типы событий журрнала
	/// </summary>
	public enum LogEventType
	{
		Information,
		Warning,
		Error,
		Activities
	}
}
