using System;
using System.IO;

namespace SLFolderScaner
{
	public enum WriteLogMode
	{
		None,           // Ничего не писать
		LogNormal,      // записывать только error.log, oper.log и norm.log
		LogExtras,      // записывать только error.log, oper.log и extras.log
		ProcessingContextOnly
	}
	/// <summary>
	/// Интерфейс класса который может анализрировать содержимое сосотояния файла и принимать решение година ли данный файл для анализа,
	/// Также есть всякие методы для старта, останова и получения состояния
	/// </summary>
	public interface IFileContentProcessor
	{
		/// <summary>
		/// Метод проверки расширения файла и принормальный ли файл. При необходимости пишет что не так в log и возвращает
		/// ответ пригоден ли.
		/// </summary>
		/// <returns>Возвращает пригоден ли файл</returns>
		bool IsFileSuitable(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath);

		/// <summary>
		///  Проверяет на расширение и проводит анализ возможности обработки
		/// </summary>
		bool CheckFileForProcessing(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath);

		/// <summary>
		/// Метод предстартовой инициализации пишется в лог и производится инициализация и начальная проверка возможности операции с файлом.
		/// Чтение метаданных и т.д., затем формируется контекст который как раз для протоколирования всего процесса и складывается в лог.
		/// Также есть возможность отказать контекст вернуть NULL
		/// </summary>
		/// <returns>Возвращает обьект который отражает контекст данного процесса преобразования для дальнейшего протоколиролования</returns>
		object Start(TextWriter logWriter, string fullPath, ILogger logger, string sourceFilePath);

		/// <summary>
		/// Метод для полученя прогресса процесса преобразования и состояния.
		/// </summary>
		/// <param name="logWriter">Текстовой поток для контекстного протоколирования</param>
		/// <param name="context">Контекст операции с файлом</param>
		/// <param name="percentage">Получает процент прогресса операции</param>
		/// <param name="errorMessage">Получает сообщения об ошибке если таковые имеются</param>
		/// <returns>Возвращает статус выполнения операции</returns>
		bool GetProgress(TextWriter logWriter, object context, out byte percentage, out string errorMessage, ILogger logger, string sourceFilePath);

		/// <summary>
		/// Проишходит по всей видимости если процесс полностью завершен и выполнены все необходимые действия до вызова Close
		/// </summary>
		void Stop(TextWriter logWriter, object context, ILogger logger, string sourceFilePath);

		/// <summary>
		/// И наконец окончательное завершение обработки. Вызывается даже если Stop тоже вызывался.
		/// </summary>
		void Close(TextWriter logWriter, object context, WriteLogMode logMode, ILogger logger, string sourceFilePath);
	}

	public interface IFileContentProcessor2 : IFileContentProcessor
	{
		/// <summary>
		/// метод является переопределением для IsFileSuitable добавляя возможность не загружать mpg файлы для преобразования,
		/// если они конвертируются в wav.
		/// </summary>
		bool IsFileSuitableEx(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath, bool bUseWAVWithOutAVI);
	}

	/// <summary>
	/// Интерфейс отвечает за возможность протоколировать ход обработки файла.
	/// </summary>
	public interface ILogger
	{
		void WriteEntry(LogEventType eventType, string message, Exception exception);
		void WriteEntry(LogEventType eventType, string message);

		void LogOperation(string text);
		void LogWriteError(string sourceFilePath, string text);

		void LogWriteTrace(string sourceFilePath, string text);
	}
}
