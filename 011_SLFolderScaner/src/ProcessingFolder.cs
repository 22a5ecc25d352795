/*
 * Keeps the entry list and two work queues for one watched folder: scan tasks that list a folder,
 * and files that wait for content processing. RestartProcessing seeds the scan queue with one
 * top-level task. A caller then dequeues each task, runs ExecuteScanTask and calls
 * OnCompleteScanTask; the scan adds subfolder tasks and suitable files, queuing the files that
 * need work. Queued files go through ProcessFile, which configures the shared SoundLevelNormalizer
 * from the folder settings and polls it until it finishes or a stop is signalled;
 * OnProcessFileComplete then clears the per-file state. The queues, the entries, the status and
 * the progress share one lock, and every visible change is raised as a PropertyChanged event.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Collections;
using System.ComponentModel.Design;
using System.Collections.Generic;

using SLFolderScaner.Audio;

namespace SLFolderScaner
{
	[DebuggerDisplay("{ProcessingMode}, {FullName}")]
	public class ProcessingFolder: FSFolder, INotifyPropertyChanged, IFSEListListener
	{
		#region Data

		/// <summary>
		/// Guards both queues, the entry list, the current status and the file progress value.
		/// </summary>
		private readonly object synchronizationLock;

		/// <summary>
		/// Known subfolders and files, looked up by full path, so a rescan finds the existing entry
		/// object instead of adding a second one.
		/// </summary>
		private readonly FSEList _entries;
		/// <summary>
		/// Pending scan tasks; each task pairs a folder with the FSTaskMode flags it was created
		/// with.
		/// </summary>
		private readonly Queue<FSTask> _scanQueue;
		private readonly Queue<FSFile> _fileQueue;

		private readonly FolderSettings _settings;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private FolderProcessingStatus _currentStatus;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private int _processedFileCount;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private string _processingFileName;
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private int? _fileProcessingProgress;

		#endregion // ! Data


		#region C-tors

		/// <summary>
		/// Makes this folder the owner of the settings object; ProcessFile later reads the settings
		/// back through file.Owner.Settings.
		/// </summary>
		internal ProcessingFolder( FolderSettings settings )
			: base( null, settings.FolderPath )
		{
			_settings = settings;
			settings.Owner = this;

			synchronizationLock = new object();

			_entries = new FSEList( this );
			_scanQueue = new Queue<FSTask>();
			_fileQueue = new Queue<FSFile>();
		}

		#endregion


		#region Managing

		/// <summary>
		/// Empties both queues but keeps the entry list; the refresh then publishes the zero sizes
		/// and, if a size changed, sets the status to Idle.
		/// </summary>
		internal void StopProcessing()
		{
			lock ( synchronizationLock )
			{
				_scanQueue.Clear();
				_fileQueue.Clear();
			}

			updateCountsAndState();
		}


		/// <summary>
		/// Example: a Deep setting with forceFileProcessing true gives Deep|FileProcessing, so
		/// every suitable file found anywhere below is queued without asking
		/// CheckFileForProcessing.
		/// </summary>
		internal void RestartProcessing( bool forceFileProcessing )
		{
			lock ( synchronizationLock )
			{
				_scanQueue.Clear();
				_fileQueue.Clear();

				FSTaskMode mode = _settings.ProcessingMode == FolderProcessingMode.Deep
					? FSTaskMode.Deep
					: FSTaskMode.Flat;
				if ( forceFileProcessing )
					mode |= FSTaskMode.FileProcessing;

				FSTask topLevelScanTask = new FSTask( this, mode );
				_scanQueue.Enqueue( topLevelScanTask );
			}   // lock

			updateCountsAndState();
		}


		/// <summary>
		/// Returns false with FSTask.Empty when nothing is queued, so callers can loop until false.
		/// </summary>
		internal bool DequeueScanTask( out FSTask task )
		{
			lock ( synchronizationLock )
			{
				if ( _scanQueue.Count > 0 )
				{
					task = _scanQueue.Dequeue();
					return true;
				}
			}
			task = FSTask.Empty;
			return false;
		}   // DequeueScanTask


		/// <summary>
		/// Same pattern as DequeueScanTask, with null as the empty result.
		/// </summary>
		internal bool DequeueFileTask( out FSFile file )
		{
			lock ( synchronizationLock )
			{
				if ( _fileQueue.Count > 0 )
				{
					file = _fileQueue.Dequeue();
					return true;
				}
			}
			file = null;
			return false;
		}   // DequeueFileTask


		public FolderSettings Settings
		{
			get { return _settings; }
		}

		/// <summary>
		/// Copies the values into the existing object rather than replacing it, so the owner link
		/// and the folder path stay as they were. The new values reach ProcessFile on its next
		/// file, while queued scan tasks keep the mode they were built with.
		/// </summary>
		public void ApplySettings( FolderSettings settings )
		{
			_settings.ProcessingMode = settings.ProcessingMode;

			_settings.LimitDataRate = settings.LimitDataRate;
			_settings.DataRateLimit = settings.DataRateLimit;

			_settings.SoundNormalizationMode = settings.SoundNormalizationMode;
			_settings.SoundLevel = settings.SoundLevel;
			_settings.SoundLevelBS1770 = settings.SoundLevelBS1770;

			_settings.Priority = settings.Priority;
		}   // ApplySettings

		#endregion


		#region Properties

		/// <summary>
		/// Read live from the settings, so ApplySettings changes it at once.
		/// </summary>
		internal override FolderProcessingMode ProcessingMode
		{
			get { return _settings.ProcessingMode; }
		}


		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public FolderProcessingStatus CurrentStatus
		{
			get
			{
				lock ( synchronizationLock )
				{
					return _currentStatus;
				}
			}
			// Compares and stores under the lock, then raises the event outside it, and only when
			// the value really changed.
			private set
			{
				lock ( synchronizationLock )
				{
					if ( _currentStatus == value )
						return;
					_currentStatus = value;
				}   // lock

				OnPropertyChanged( _pcea_CurrentStatus );
			}   // setter
		}


		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public int FileCount
		{
			get { return _entries.FileCount; }
		}

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public int ProcessedFileCount
		{
			get { return _processedFileCount; }
			private set
			{
				if ( _processedFileCount == value )
					return;
				_processedFileCount = value;

				OnPropertyChanged( _pcea_ProcessedFileCount );
			}
		}

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public string ProcessingFileName
		{
			get { return _processingFileName; }
			private set
			{
				if ( _processingFileName == value )
					return;
				_processingFileName = value;

				OnPropertyChanged( _pcea_ProcessingFileName );
			}
		}

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public int? FileProcessingProgress
		{
			get
			{
				lock ( synchronizationLock )
				{
					return _fileProcessingProgress;
				}
			}
			// Null means no file is in progress; ProcessFile sets 0 at the start, the reported
			// values while polling, 100 on success and null again at the end.
			private set
			{
				lock ( synchronizationLock )
				{
					if ( _fileProcessingProgress == value )
						return;
					_fileProcessingProgress = value;

					OnPropertyChanged( _pcea_FileProcessingProgress );
				}   // lock
			}
		}
		#endregion // ! Properties


		#region FSE control

		/// <summary>
		/// Returns the next waiting file, or null when the file queue is empty.
		/// </summary>
		internal FSFile Dequeue()
		{
			lock ( synchronizationLock )
			{
				if ( _fileQueue.Count > 0 )
					return _fileQueue.Dequeue();

				return null;
			}
		}   // Dequeue


		/// <summary>
		/// The path is normalized through DirectoryInfo.FullName so lookups match however the path
		/// was written; newEntry is true only when a new entry was created.
		/// </summary>
		internal FSFolder appendSubfolder( string fullPathName, bool enqueueToProcess, out bool newEntry )
		{
			newEntry = false;
			DirectoryInfo di = new DirectoryInfo( fullPathName );
			lock ( synchronizationLock )
			{
				FSFolder result = (FSFolder)_entries.Find( di.FullName );
				if ( result == null )
				{
					result = new FSFolder( this, di );
					_entries.Append( result );
					newEntry = true;
					enqueueToProcess = true;
				}
				return result;
			}
		}   // appendSubfolder


		/// <summary>
		/// Example: a known file found again with enqueueToProcess true is not queued twice while
		/// it still waits, and with false it is counted as processed at once. FileCount is raised
		/// only when the count changed, which means a new entry was added.
		/// </summary>
		internal bool appendFile( string fullPathName, bool enqueueToProcess )
		{
			FileInfo fi = new FileInfo( fullPathName );
			int preCount = 0;
			int postCount = 0;
			FSFile newFile;
			lock ( synchronizationLock )
			{
				preCount = _entries.FileCount;
				newFile = (FSFile)_entries.Find( fi.FullName );
				if ( newFile == null )
				{
					newFile = new FSFile( this, fi );
					_entries.Append( newFile );
				}
				if ( enqueueToProcess )
				{
					// Contains scans the whole queue, which keeps a file from being queued twice
					// when it is found again before it was processed.
					if ( !_fileQueue.Contains( newFile ) )
						_fileQueue.Enqueue( newFile );
				}
				else
					++ProcessedFileCount;
				postCount = _entries.FileCount;
			}   // lock

			if ( preCount != postCount )
				OnPropertyChanged( _pcea_FileCount );

			return true;
		}   // appendFile


		protected bool ensureFolderEntry( string fullPathName, bool enqueueToProcess )
		{
			DirectoryInfo di = new DirectoryInfo( fullPathName );
			lock ( synchronizationLock )
			{
				FSFolder newFolder = (FSFolder)_entries.Find( di.FullName );
				if ( newFolder == null )
				{
					newFolder = new FSFolder( this, di );
					_entries.Append( newFolder );
					enqueueToProcess = true;
				}
			}   // lock

			return true;
		}   // ensureFolderEntry


		/// <summary>
		/// Passes the base class notice on as an Exists property change.
		/// </summary>
		protected override void OnExistsChanged()
		{
			OnPropertyChanged( _pcea_Exists );
		}


		/// <summary>
		/// Callback from the entry list built with this folder; the entry it drops is marked as
		/// deleted through the internal helper interface.
		/// </summary>
		void IFSEListListener.OnEntryRemoved( IFSEntry fse )
		{
			((@internal.@private.IFSEntryHelper)fse).markAsDeleted();
		}

		#endregion // ! FSE control


		#region INotifyPropertyChanged Members

		/// <summary>
		/// Shared argument objects, one per property, reused for every notice; each string must
		/// match its property name for bindings to update.
		/// </summary>
		static readonly PropertyChangedEventArgs _pcea_Exists = new PropertyChangedEventArgs( "Exists" );
		static readonly PropertyChangedEventArgs _pcea_FileCount = new PropertyChangedEventArgs( "FileCount" );
		static readonly PropertyChangedEventArgs _pcea_ProcessingFileName = new PropertyChangedEventArgs( "ProcessingFileName" );
		static readonly PropertyChangedEventArgs _pcea_ProcessedFileCount = new PropertyChangedEventArgs( "ProcessedFileCount" );
		static readonly PropertyChangedEventArgs _pcea_FileProcessingProgress = new PropertyChangedEventArgs( "FileProcessingProgress" );
		static readonly PropertyChangedEventArgs _pcea_ScanQueueSize = new PropertyChangedEventArgs( "ScanQueueSize" );
		static readonly PropertyChangedEventArgs _pcea_FileQueueSize = new PropertyChangedEventArgs( "FileQueueSize" );
		static readonly PropertyChangedEventArgs _pcea_CurrentStatus = new PropertyChangedEventArgs( "CurrentStatus" );

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged( PropertyChangedEventArgs args )
		{
			// Copying to a local first means an unsubscribe between the null test and the call
			// cannot lead to a null invocation.
			PropertyChangedEventHandler ev = PropertyChanged;
			if ( ev != null )
				ev( this, args );
		}

		#endregion // ! INotifyPropertyChanged Members


		#region Complete processing

		/// <summary>
		/// Drops all entries and waiting files but leaves the scan queue alone; FileCount is raised
		/// every time and the processed count is reset to 0.
		/// </summary>
		internal void _clearAll()
		{
			lock ( synchronizationLock )
			{
				_entries.Clear();
				_fileQueue.Clear();
			}   // lock

			OnPropertyChanged( _pcea_FileCount );
			ProcessedFileCount = 0;
		}   // _clearAll

		#endregion // ! Complete processing


		#region Scan tasks

		/// <summary>
		/// Sets the status to Scanning, and a folder that no longer exists ends the task with
		/// nothing added. Subfolders are followed only with the Deep flag, and each one gets a task
		/// with the same mode, so the flags pass down the whole tree. Any exception ends the
		/// listing and is logged as a warning.
		/// </summary>
		internal void ExecuteScanTask( FSTask task, EventWaitHandle stopEvent, int milisecondsTimeout )
		{
			CurrentStatus = FolderProcessingStatus.Scanning;

			LogWriter logWriter = null;
			try
			{
				ILogger logger = FolderScaner.Logger;
				logWriter = new LogWriter();
				if ( !task.folder.Exists )
					return;

				foreach ( FileSystemInfo scannedFile in task.folder.GetFileSystemInfos() )
				{
					if ( scannedFile is DirectoryInfo )
					{
						if ( (task.mode & FSTaskMode.Deep) != 0 )
						{
							bool newEntry;
							FSFolder folder = appendSubfolder( scannedFile.FullName, true, out newEntry );
							lock ( synchronizationLock )
							{
								_scanQueue.Enqueue( new FSTask( folder, task.mode ) );
							}
						}
					}
					else
					{
						// Set before each check, so log output from the processor is tied to the
						// file being looked at.
						logWriter.sourceFileName = scannedFile.FullName;

						if ( _fileContentProcessor.IsFileSuitableEx( logWriter
							, scannedFile.FullName, scannedFile.Extension
							, logger, logWriter.sourceFileName
							, FolderScaner.Instance.NormalizeWAVWithoutAVI
							) )
						{
							// Because of the short-circuit, CheckFileForProcessing is not called
							// when the task forces processing.
							bool mustProcess = (task.mode & FSTaskMode.FileProcessing) != 0
								|| _fileContentProcessor.CheckFileForProcessing( logWriter
								, scannedFile.FullName, scannedFile.Extension
								, logger, logWriter.sourceFileName
								);

							appendFile( scannedFile.FullName, mustProcess );
						}
					}
				}
			}
			catch ( Exception e )
			{
				FolderScaner.Logger.WriteEntry( LogEventType.Warning, null, e );
			}
			finally
			{
				// The null test covers a failure before the log writer was created.
				if ( logWriter != null )
					logWriter.Dispose();
			}   // try-finally
		}   // ExecuteScanTask

		#endregion // Scan tasks


		#region Progress support

		/// <summary>
		/// Returns the size stored by updateCountsAndState, not the live queue count.
		/// </summary>
		public int ScanQueueSize
		{
			get { lock ( _scanQueue ) { return _scanQueueSize; } }
		}

		public int FileQueueSize
		{
			get { lock ( _fileQueue ) { return _fileQueueSize; } }
		}

		/// <summary>
		/// Called by the caller after each scan task, so size and status events catch up with the
		/// queue changes the scan made.
		/// </summary>
		internal void OnCompleteScanTask()
		{
			updateCountsAndState();
		}   // OnCompleteScanTask


		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private int _scanQueueSize;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private int _fileQueueSize;


		/// <summary>
		/// The status is recomputed only when a size changed. Example: 0 scan tasks and 3 files
		/// give Waiting, and both queues drained give Idle. Events are raised after the lock is
		/// released.
		/// </summary>
		private void updateCountsAndState()
		{
			bool scanChanged = false, filesChanged = false;
			int count;
			lock ( synchronizationLock )
			{
				count = _scanQueue.Count;
				if ( count != _scanQueueSize )
				{
					_scanQueueSize = count;
					scanChanged = true;
				}

				count = _fileQueue.Count;
				if ( count != _fileQueueSize )
				{
					_fileQueueSize = count;
					filesChanged = true;
				}
			}
			if ( scanChanged )
				OnPropertyChanged( _pcea_ScanQueueSize );
			if ( filesChanged )
				OnPropertyChanged( _pcea_FileQueueSize );

			if ( scanChanged || filesChanged )
			{
				if ( (_fileQueueSize + _scanQueueSize) == 0 )
					CurrentStatus = FolderProcessingStatus.Idle;
				else
					CurrentStatus = FolderProcessingStatus.Waiting;
			}   // end of if any tasks queue changed
		}   // updateCountsAndState

		#endregion // ! Progress support


		#region Process files

		/// <summary>
		/// One static processor for all folders; ProcessFile sets the static SoundLevelNormalizer
		/// level, mode and rate before each start, so the last folder's settings apply.
		/// </summary>
		private static readonly IFileContentProcessor2 _fileContentProcessor = SoundLevelNormalizer.Instance;


		/// <summary>
		/// Compares only metadata: any difference in length, last write time or creation time
		/// counts as modified.
		/// </summary>
		static bool checkFileModified( FileInfo fileInfo, FileInfo testInfo )
		{
			return fileInfo.Length != testInfo.Length
				|| fileInfo.LastWriteTime != testInfo.LastWriteTime
				|| fileInfo.CreationTime != testInfo.CreationTime;
		}   // checkFileModified


		/// <summary>
		/// Writes a single line, VolumeDB=0, next to the audio file, for example a.wav gives
		/// a.SLIni, replacing any file already there. It does this only when CreateSLIniOnFail is
		/// set, and a write failure is recorded on the log writer as an error instead of being
		/// thrown.
		/// </summary>
		private void CreateFakeSLIni( string fileName, LogWriter logWriter )
		{
			if ( !FolderScaner.Instance.CreateSLIniOnFail )
				return;

			try
			{
				string slIniName = System.IO.Path.ChangeExtension( fileName, "SLIni" );
				using ( StreamWriter sw = new StreamWriter( slIniName ) )
					sw.WriteLine( "VolumeDB=0" );
			}
			catch ( Exception fileException )
			{
				if ( logWriter != null )
				{
					logWriter.LogEventType = LogEventType.Error;
					logWriter.Exception = fileException;
				}
			}
		}   // CreateFakeSLIni


		/// <summary>
		/// fileInfo is the snapshot taken when the file was found; if the file has changed since,
		/// it goes back to the end of the queue and is tried later, and the finally block still
		/// runs.
		/// </summary>
		internal void ProcessFile( FSFile file, FileInfo fileInfo, EventWaitHandle stopEvent, int pollTimeout )
		{
			ILogger logger = FolderScaner.Logger;
			LogWriter logWriter = null;
			object processingContext = null;
			WriteLogMode writeLogMode = WriteLogMode.None;

			DateTime startTime = DateTime.Now;
			try
			{
				logWriter = new LogWriter();
				logWriter.sourceFileName = file.FullName;

				logWriter.Write( "File: " );
				logWriter.WriteLine( file.Path.Value );

				CurrentStatus = FolderProcessingStatus.ProcessingFile;

				FileInfo newInfo = new FileInfo( file.FullName );
				if ( checkFileModified( fileInfo, newInfo ) )
				{
					lock ( synchronizationLock )
					{
						_fileQueue.Enqueue( file );
					}

					return;
				}   // endof if file was modified

				FileProcessingProgress = 0;
				ProcessingFileName = file.RelativePath;

				FolderSettings folderSettings = file.Owner.Settings;
				// BS.1770 mode replaces the level with its own setting; any mode not listed falls
				// back to FilePeak. The level is set after the mode, since the mode picks its slot.
				switch ( folderSettings.SoundNormalizationMode )
				{
					case SoundNormalizationMode.PeakLevel:
						SoundLevelNormalizer.Mode = NormalizationMode.FilePeak;
						break;
					case SoundNormalizationMode.TrackPeakLevel:
						SoundLevelNormalizer.Mode = NormalizationMode.FileTrackPeak;
						break;
					case SoundNormalizationMode.Rms:
						SoundLevelNormalizer.Mode = NormalizationMode.Rms;
						break;
					case SoundNormalizationMode.ITU_BS_1770:
						SoundLevelNormalizer.Mode = NormalizationMode.ITU_BS_1770;
						SoundLevelNormalizer.CurrentLevel = folderSettings.SoundLevelBS1770;
						break;
					default:
						SoundLevelNormalizer.Mode = NormalizationMode.FilePeak;
						break;
				}
				if ( SoundLevelNormalizer.Mode != NormalizationMode.ITU_BS_1770 )
					SoundLevelNormalizer.CurrentLevel = folderSettings.SoundLevel;

				// Null tells the normalizer there is no data rate limit.
				if ( folderSettings.LimitDataRate )
					SoundLevelNormalizer.DataRateLimit = folderSettings.DataRateLimit;
				else
					SoundLevelNormalizer.DataRateLimit = null;

				processingContext = _fileContentProcessor.Start( logWriter, file.FullName, logger, logWriter.sourceFileName );

				// WaitOne both waits between polls and detects a stop. A stopped file returns
				// without reaching 100 or being counted, and it is closed with WriteLogMode.None.
				for ( ; ; )
				{
					if ( stopEvent.WaitOne( pollTimeout ) )
					{
						_fileContentProcessor.Stop( logWriter, processingContext, logger, logWriter.sourceFileName );
						return;
					}

					byte progress;
					string errorMessage;
					// False from GetProgress means the work is done; an error message becomes an
					// exception, so the general catch logs it as an error and writes the fallback
					// file.
					if ( !_fileContentProcessor.GetProgress( logWriter, processingContext, out progress, out errorMessage, logger, logWriter.sourceFileName ) )
					{
						Trace.WriteLine( "----- complete ------" );
						break;
					}
					Trace.WriteLine( "----- continue ------" );
					if ( errorMessage != null )
					{
						Trace.WriteLine( "----- error ------" );
						throw new Exception( errorMessage );
					}
					FileProcessingProgress = progress;
				}   // end of timerfor
				// Only a finished run is closed with ProcessingContextOnly.
				writeLogMode = WriteLogMode.ProcessingContextOnly;
				FileProcessingProgress = 100;

				ProcessedFileCount += 1;
			}
			catch ( FileProcessingException fserr )
			{
				// A FileProcessingException is logged as a warning, its message passed through
				// FolderScaner.Substitute; any other exception is logged as an error with the
				// whole exception. Both write the fallback file first.
				CreateFakeSLIni( file.FullName, logWriter );

				if ( logWriter == null )
					throw;
				logWriter.LogEventType = LogEventType.Warning;
				logWriter.WriteLine( FolderScaner.Substitute( fserr.Message ) );
			}
			catch ( Exception e )
			{
				CreateFakeSLIni( file.FullName, logWriter );

				if ( logWriter == null )
					throw;

				logWriter.LogEventType = LogEventType.Error;
				logWriter.Exception = e;
			}   // try-catch
			finally
			{
				// Close runs on every path, including a stop and a re-queue, when the context is
				// still null.
				_fileContentProcessor.Close( logWriter, processingContext, writeLogMode, logger, logWriter.sourceFileName );

				DateTime endTime = DateTime.Now;
				TimeSpan duration = endTime - startTime;
				string durationStr = duration.ToString();
				// Example: 00:01:23.4567890 has its dot at 8, and Remove(11) leaves 00:01:23.45; a
				// duration with no fraction has no dot and stays as it is.
				int calcPointPos = durationStr.IndexOf( '.' );
				if ( calcPointPos > 0 )
					durationStr = durationStr.Remove( calcPointPos + 3 );
				logWriter.WriteLine( "{0}: {1}", FolderScaner.Substitute( FolderScaner.key_ElapsedTime ), durationStr );

				// Only the progress is cleared here; the file name stays until
				// OnProcessFileComplete.
				FileProcessingProgress = null;
				if ( logWriter != null )
					logWriter.Dispose();
			}   // try-finally
		}   // ProcessFile


		/// <summary>
		/// Called by the caller after each file; clears the per-file fields and refreshes the sizes
		/// and the status.
		/// </summary>
		internal void OnProcessFileComplete()
		{
			FileProcessingProgress = null;
			ProcessingFileName = null;

			updateCountsAndState();
		}   // OnProcessFileComplete

		#endregion // ! Process files
	}   // end of class ProcessingFolder
}   // end of namespace SLFolderScaner
