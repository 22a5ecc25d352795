/*
 * Keeps one shared scanner that holds the watched folders and runs a single background thread,
 * which on each pass takes a pending folder scan first, then one file, and otherwise sleeps until
 * woken or until the rescan interval ends. Folders are added and removed while locking the folder
 * collection itself. A copy sorted by descending priority is kept beside it, and each change
 * signals a wake-up event so an idle thread resumes at once. StartProcessing creates the thread
 * and StopProcessing signals the stop event and joins it. Settings and state are exposed as
 * properties whose change notifications are raised outside their locks, and log text comes from a
 * key-to-text table filled through AddStringSubstitution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SLFCProcessor;
using @internal.@private;

namespace SLFolderScaner
{
    #region FolderScaner
    /// <summary>
    /// Organizes the scanning of folders and files with subsidiary objects.
    /// Singleton.
    /// </summary>
    public sealed class FolderScaner
        : INotifyPropertyChanged
    {
        #region Setting fields

        /// <summary>
        /// Table of texts for Substitute, keyed by the key_ constants; SortedList.Add throws on a
        /// duplicate key, so each key can be registered only once.
        /// </summary>
        private readonly SortedList<string, string> _substitutions;
        #endregion

        #region Synchronization

        /// <summary>
        /// Guards the settings fields (flags, selection mode and both timeouts); the scanning state
        /// is guarded separately by _processingLock.
        /// </summary>
        private readonly object _synchronizationLock;
        private readonly object _processingLock;
        #endregion

        /// <summary>
        /// "Scaner" object with which the service works.
        /// </summary>
        private static readonly FolderScaner _instance = new FolderScaner();

        /// <summary>
        /// The single instance of the scaner.
        /// </summary>
        public static FolderScaner Instance { get { return _instance; } }

        #region State of the thread of scanning

        /// <summary>
        /// Event for the commands "start" and "stop" of the thread of scanning.
        /// </summary>
        private readonly ManualResetEvent
            _stopEvent,
            _continueEvent;
        #endregion
        #region Scaner settings

        /// <summary>
        /// Flag for the saving of an unsuccessfully processed file.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _createSLIniOnFail;

        /// <summary>
        /// Backing field for NormalizeWAVWithoutAVI, read and written under _synchronizationLock
        /// like the other settings.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _normalizeWAVWithoutAVI;

        /// <summary>
        /// Mode of selection of the next file among the folders.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FileSelectionMode _fileSelectionMode;

        /// <summary>
        /// Flag for the start of processing.
        /// </summary>
        private bool _processingStarted;
        #endregion
        #region Advanced

        /// <summary>
        /// Flag for the attendance of processing.
        /// </summary>
        private ProcessingState _scanningState;

        /// <summary>
        /// The interval between overbypasses of the list of folders.
        /// </summary>
        private TimeSpan _nextScanStepTimeout;

        /// <summary>
        /// The interval between availability tests of the file.
        /// </summary>
        private TimeSpan _fileProcessingTimeout;
        #endregion
        #region Variable state

        /// <summary>
        /// Backing fields of CurrentFolderName and CurrentFileName; only processingThreadWorker
        /// writes them, with no lock.
        /// </summary>
        private string _currentFolderName, _currentFileName;
        #endregion

        #region Collection of scanned folders

        /// <summary>
        /// List of folders of processing represented additionally.
        /// </summary>
        private readonly ObservableCollection<ProcessingFolder>
            _foldersList;

        /// <summary>
        /// Wrapper for all contents of the list with protection of data from changes.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ProcessingFolder> _all;

        /// <summary>
        /// The list of folders of processing sorted by priority at the time of occasion of the function of translation.
        /// </summary>
        private List<ProcessingFolder> _sortedFolders;
        #endregion

        /// <summary>
        /// The thread of scanning.
        /// </summary>
        private Thread _processingThread;
        #region Protocol of motion about files

        /// <summary>
        /// The logging instrument.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ILogger _logger;
        #endregion

        #region .ctor

        /// <summary>
        /// Private so that Instance stays the only object; the static field initializer creates it
        /// once, when the class is first used.
        /// </summary>
        private FolderScaner()
        {
            _substitutions = new SortedList<string, string>();
            _synchronizationLock = new object();
            _processingLock = new object();
            _foldersList = new ObservableCollection<ProcessingFolder>();
            _all = new ReadOnlyObservableCollection<ProcessingFolder>(_foldersList);
            _sortedFolders = new List<ProcessingFolder>();
            // Starts signalled, so the scanner counts as stopped until StartProcessing resets it;
            // a worker started with it still set would leave its loop at the first wait.
            _stopEvent = new ManualResetEvent(true);
            // Starts unsignalled; AddNewFolder, RemoveFolder and StartProcessing(folder) set it to
            // end the worker's idle wait early.
            _continueEvent = new ManualResetEvent(false);
            _processingStarted = false;
            // Defaults: a full re-enqueue of all folders after one idle minute, and a five-second
            // wait before each file is processed.
            _nextScanStepTimeout = TimeSpan.FromMinutes(1);
            _fileProcessingTimeout = TimeSpan.FromSeconds(5);
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The delegate is copied to a local so that a handler unsubscribing on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region Property afterwards of the object

        // @ CreateSLIniOnFail

        private static readonly PropertyChangedEventArgs _pcea_CreateSLIniOnFail =
            new PropertyChangedEventArgs("CreateSLIniOnFail");

        /// <summary>
        /// Like the other settings, the getter copies the field under the lock, and the setter
        /// returns without an event when the value is unchanged; the event is raised after the lock
        /// is released, so handlers never run while holding it.
        /// </summary>
        public bool CreateSLIniOnFail
        {
            get
            {
                bool retVal;
                lock (_synchronizationLock)
                    retVal = _createSLIniOnFail;
                return retVal;
            }
            set
            {
                lock (_synchronizationLock)
                {
                    if (_createSLIniOnFail == value)
                        return;
                    _createSLIniOnFail = value;
                }
                OnPropertyChanged(_pcea_CreateSLIniOnFail);
            }
        }

        // @ NormalizeWAVWithoutAVI

        private static readonly PropertyChangedEventArgs _pcea_NormalizeWAVWithoutAVI =
            new PropertyChangedEventArgs("NormalizeWAVWithoutAVI");

        public bool NormalizeWAVWithoutAVI
        {
            get
            {
                bool retVal;
                lock (_synchronizationLock)
                    retVal = _normalizeWAVWithoutAVI;
                return retVal;
            }
            set
            {
                lock (_synchronizationLock)
                {
                    if (_normalizeWAVWithoutAVI == value)
                        return;
                    _normalizeWAVWithoutAVI = value;
                }
                OnPropertyChanged(_pcea_NormalizeWAVWithoutAVI);
            }
        }

        // @ FileSelectionMode

        private static readonly PropertyChangedEventArgs _pcea_FileSelectionMode =
            new PropertyChangedEventArgs("FileSelectionMode");

        public FileSelectionMode FileSelectionMode
        {
            get
            {
                FileSelectionMode retVal;
                lock (_synchronizationLock)
                    retVal = _fileSelectionMode;
                return retVal;
            }
            set
            {
                lock (_synchronizationLock)
                {
                    if (_fileSelectionMode == value)
                        return;
                    _fileSelectionMode = value;
                }
                OnPropertyChanged(_pcea_FileSelectionMode);
            }
        }

        // @ ProcessingStarted

        private static readonly PropertyChangedEventArgs
            _pceaProcessingStarted = new PropertyChangedEventArgs("ProcessingStarted");

        /// <summary>
        /// Has no lock: StartProcessing sets it to true on the caller's thread before the scanning
        /// thread exists, the worker sets it to true again, and the worker's finally block sets it
        /// to false.
        /// </summary>
        public bool ProcessingStarted
        {
            get
            {
                return _processingStarted;
            }

            private set
            {
                if (_processingStarted == value)
                    return;
                _processingStarted = value;
                OnPropertyChanged(_pceaProcessingStarted);
            }
        }

        // @ ScanProcessState


        private static readonly PropertyChangedEventArgs _pcea_ScanProcessState =
            new PropertyChangedEventArgs("ScanProcessState");

        /// <summary>
        /// The only property guarded by _processingLock; across one run it goes Activating
        /// (StartProcessing), Active (worker start), Deactivating (StopProcessing), Inactive
        /// (worker finally, or a failed start).
        /// </summary>
        public ProcessingState ScanProcessState
        {
            get
            {
                ProcessingState retVal;
                lock (_processingLock)
                    retVal = _scanningState;
                return retVal;
            }
            set
            {
                lock (_processingLock)
                {
                    if (_scanningState == value)
                        return;
                    _scanningState = value;
                }
                OnPropertyChanged(_pcea_ScanProcessState);
            }
        }
        // @ ScanStepTimeout

        private static readonly PropertyChangedEventArgs _pcea_ScanStepTimeout =
            new PropertyChangedEventArgs("ScanStepTimeout");

        /// <summary>
        /// Length of the worker's idle wait; when it passes with no stop or wake-up signal, every
        /// existing folder is restarted through EnqueueAll.
        /// </summary>
        public TimeSpan ScanStepTimeout
        {
            get
            {
                TimeSpan retVal;
                lock (_synchronizationLock)
                    retVal = _nextScanStepTimeout;
                return retVal;
            }
            set
            {
                lock (_synchronizationLock)
                {
                    if (_nextScanStepTimeout == value)
                        return;
                    _nextScanStepTimeout = value;
                }
                OnPropertyChanged(_pcea_ScanStepTimeout);
            }
        }

        // @ FileProcessingTimeout

        private static readonly PropertyChangedEventArgs _pcea_FileProcessingTimeout =
            new PropertyChangedEventArgs("FileProcessingTimeout");

        public TimeSpan FileProcessingTimeout
        {
            get
            {
                TimeSpan retVal;
                lock (_synchronizationLock)
                    retVal = _fileProcessingTimeout;
                return retVal;
            }
            set
            {
                // Negative values are rejected before the lock is taken; zero is allowed, and it
                // makes the per-file wait only poll the stop event.
                if (value.TotalMilliseconds < 0)
                    throw new ArgumentOutOfRangeException();
                lock (_synchronizationLock)
                {
                    if (_fileProcessingTimeout == value)
                        return;
                    _fileProcessingTimeout = value;
                }
                OnPropertyChanged(_pcea_FileProcessingTimeout);
            }
        }
        #endregion

        #region Variable state of the object

        // @ CurrentFolderName

        private static readonly PropertyChangedEventArgs _pcea_CurrentFolderName =
            new PropertyChangedEventArgs("CurrentFolderName");

        /// <summary>
        /// We obtain the name of the folder on which the work is in the current state.
        /// </summary>
        public string CurrentFolderName
        {
            // The change event for this property and CurrentFileName is raised on the scanning
            // thread, so subscribers get it on that thread.
            get { return _currentFolderName; }
            private set
            {
                if (_currentFolderName == value)
                    return;
                _currentFolderName = value;
                OnPropertyChanged(_pcea_CurrentFolderName);
            }
        }

        // @ CurrentFileName

        private static readonly PropertyChangedEventArgs _pcea_CurrentFileName =
            new PropertyChangedEventArgs("CurrentFileName");

        /// <summary>
        /// We obtain the relative name of the file on which the work is in the current state.
        /// </summary>
        public string CurrentFileName
        {
            get { return _currentFileName; }
            private set
            {
                if (_currentFileName == value)
                    return;
                _currentFileName = value;
                OnPropertyChanged(_pcea_CurrentFileName);
            }
        }
        #endregion

        #region Operation with the folders witli scanning

        /// <summary>
        /// Receiving of the list of folders of processing.
        /// </summary>
        public ReadOnlyObservableCollection<ProcessingFolder> FoldersList { get { return _all; } }

        /// <summary>
        /// Check in the presence of the specified directory in the list processing.
        /// </summary>
        /// <param name="newPath">The name of the checked directory on which not is the repeat.</param>
        /// <param name="conflictingFolder">The detected repeat of the directory.</param>
        public AddFolderResult CheckAdd(FSPath newPath, FolderProcessingMode processingMode, out ProcessingFolder conflictingFolder)
        {
            // The collection itself is the lock object for every folder-list operation in this
            // class.
            lock (_foldersList)
            {
                foreach (var pf in _foldersList)
                {
                    // Assigned before the checks, so on an early return it is the folder that
                    // caused the conflict; only a full pass with no match ends with null.
                    conflictingFolder = pf;
                    var existingPath = pf.Path;
                    if (existingPath.Equals(newPath))
                        return AddFolderResult.AlreadyExist;

                    // Conflicts are tested folder by folder in list order, and the first one found
                    // is returned; for example, an existing Deep folder whose path the new path
                    // IsChildOf gives ParentExist even if a later folder is an exact match.
                    if (pf.ProcessingMode == FolderProcessingMode.Deep && newPath.IsChildOf(existingPath))
                        return AddFolderResult.ParentExist;

                    // Only a new Deep folder can conflict with an existing child; a non-Deep new
                    // folder above an existing one passes this check.
                    if (processingMode == FolderProcessingMode.Deep && existingPath.IsChildOf(newPath))
                        return AddFolderResult.ChildExist;
                }
            }
            conflictingFolder = null;
            return AddFolderResult.NewFolder;
        }

        /// <summary>
        /// Additions of the new directory described by the given settings.
        /// </summary>
        /// <param name="folderSettings">Settings of adding.</param>
        /// <returns>The object a folder of processing.</returns>
        public ProcessingFolder AddNewFolder(FolderSettings folderSettings)
        {
            // Does not consult CheckAdd, so callers wanting duplicate or nesting checks must call
            // it first; the folder object is built outside the lock.
            ProcessingFolder pfolder = new ProcessingFolder(folderSettings);
            lock (_foldersList)
            {
                _foldersList.Add(pfolder);
                pfolder.RestartProcessing(false);

                _sortedFolders.Add(pfolder);
                // Comparing pf2 against pf1 sorts by descending priority with null treated as 0;
                // for example, priorities 3, null, 5 become 5, 3, null. List.Sort is unstable, so
                // folders of equal priority may swap places.
                _sortedFolders.Sort((pf1, pf2) => (pf2.Settings.Priority ?? 0).CompareTo(pf1.Settings.Priority ?? 0));

                // The subscription keeps the sorted copy in order when this folder's Priority
                // changes later; RemoveFolder detaches it.
                pfolder.Settings.PropertyChanged += Settings_PropertyChanged;

                // Wakes an idle worker so the new folder is scanned without waiting for
                // ScanStepTimeout.
                _continueEvent.Set();
            }
            return pfolder;
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named exactly Priority triggers a re-sort; it runs on whichever thread
            // changed the setting and waits while the worker holds the folder-list lock.
            if (string.Compare(e.PropertyName, "Priority") == 0)
                lock (_foldersList)
                    _sortedFolders.Sort((pf1, pf2) => (pf2.Settings.Priority ?? 0).CompareTo(pf1.Settings.Priority ?? 0));
        }
        /// <summary>
        /// The deletion of the directory described by the given settings from the list processing.
        /// </summary>
        /// <param name="processingFolder">The removed directory.</param>
        public void RemoveFolder(ProcessingFolder processingFolder)
        {
            lock (_foldersList)
            {
                // A folder that is not in the list is ignored, so removing it twice is harmless.
                var index = _foldersList.IndexOf(processingFolder);
                if (index < 0)
                    return;
                // The folder is cleared and marked deleted before it leaves the list; the handler
                // is detached and the folder leaves the sorted copy, so later priority changes no
                // longer re-sort it.
                processingFolder._clearAll();
                ((IFSEntryHelper)processingFolder).markAsDeleted();
                _foldersList.RemoveAt(index);
                processingFolder.Settings.PropertyChanged -= Settings_PropertyChanged;

                _sortedFolders.Remove(processingFolder);
                // Wakes the worker so its next pass runs against the reduced list.
                _continueEvent.Set();
            }
        }

        /// <summary>
        /// Queue of processing of all of all folders of processing.
        /// </summary>
        private void EnqueueAll()
        {
            // Called when the worker starts and after every idle timeout; folders whose Exists is
            // false are skipped and keep their state.
            lock (_foldersList)
                foreach (var pf in _foldersList)
                    if (pf.Exists)
                        pf.RestartProcessing(false);
        }

        /// <summary>
        /// Returns the folder at index modulo the count, or null for an empty list; with incr,
        /// index moves to the next slot with wrap-around. For example, with 3 folders and index 5,
        /// folder 2 is returned and index becomes 0.
        /// </summary>
        private ProcessingFolder Get(ref int index, bool incr)
        {
            lock (_foldersList)
            {
                if (_foldersList.Count == 0)
                    return null;
                var i = index % _foldersList.Count;
                if (incr)
                    index = (i + 1) % _foldersList.Count;
                return _foldersList[i];
            }
        }

        private bool dequeueScanTask(out FSTask task)
        {
            // Scan tasks are taken from folders in insertion order rather than priority order, so
            // an earlier-added folder's scans always come first.
            lock (_foldersList)
                foreach (var pf in _foldersList)
                    if (pf.DequeueScanTask(out task))
                        return true;
            task = FSTask.Empty;
            return false;
        }

        private bool isSamePriority()
        {
            lock (_foldersList)
            {
                // uint.MaxValue marks "previous folder had no priority"; first marks "no folder
                // seen yet".
                uint currentPriority = uint.MaxValue;
                bool first = true;
                foreach (var pf in _foldersList)
                {
                    // Traces: 2,2,2 gives true; 2,3 gives false; 2,null gives false; null,2 gives
                    // false; null,null gives true; an empty or single-entry list gives true.
                    if (!first &&
                        currentPriority != (pf.Settings.Priority ?? uint.MaxValue))
                        return false;
                    first = false;
                    currentPriority = pf.Settings.Priority ?? uint.MaxValue;
                }
                return true;
            }
        }

        private void rescanFoldersWithHigherPriority(int index)
        {
            // Checked before the lock; index is the position last set by dequeueFileTask.
            if (index >= _sortedFolders.Count)
                return;
            lock (_foldersList)
            {
                // With equal priorities every folder is served in round-robin order anyway, so
                // nothing is restarted.
                if (!isSamePriority())
                {
                    var priority = _sortedFolders[index].Settings.Priority ?? 0;
                    // FindLastIndex searches backward from index toward 0, and the list is in
                    // descending order, so this finds the last folder with strictly higher
                    // priority. For example, with sorted priorities 5,5,3,1 and index 3, it
                    // returns 2 and folders 2, 1 and 0 are restarted; when none is higher, it
                    // returns -1 and the loop does nothing.
                    index = _sortedFolders.FindLastIndex(index, pf => (pf.Settings.Priority ?? 0) > priority);
                    for (int i = index; i >= 0; i--)
                        _sortedFolders[i].RestartProcessing(false);
                }
            }
        }

        private bool dequeueFileTask(out FSFile file, ref int index)
        {
            lock (_foldersList)
            {
                file = null;
                // Equal priorities select round-robin over _foldersList; otherwise the
                // highest-priority folder with a pending file always wins.
                if (isSamePriority())
                {
                    var count = _foldersList.Count;
                    if (count == 0)
                        return false;
                    // An index that is out of range after removals restarts at 0; in Files mode
                    // the start moves one folder on, so consecutive files come from different
                    // folders, while other modes stay on the same folder until it has no files.
                    if (index >= count)
                        index = 0;
                    else if (_fileSelectionMode == FileSelectionMode.Files)
                        index = (index + 1) % count;
                    // Each folder is tried at most once; for example, with 3 folders, index 1 and
                    // Files mode, the order is 2, 0, 1. On success, index names the folder that
                    // gave the file.
                    for (var i = count; i > 0; i--)
                    {
                        var pf = _foldersList[index];
                        if (pf.DequeueFileTask(out file))
                            return true;
                        index = (index + 1) % count;
                    }
                }
                else
                {
                    for (int i = 0; i < _sortedFolders.Count; i++)
                    {
                        var pf = _sortedFolders[i];
                        if (pf.DequeueFileTask(out file))
                        {
                            // In priority mode index is a position in _sortedFolders, which is
                            // what rescanFoldersWithHigherPriority expects.
                            index = i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool dequeueFileTask(out FSFile file,
         ref int index, bool incr)
        {
            lock (_foldersList)
            {
                if (_foldersList.Count == 0)
                {
                    file = null; return false;
                }
                index = index % _foldersList.Count;
                var pfolder = _foldersList[index];
            }
            file = null;
            return false;
        }
        #endregion


        #region Service controls

        /// <summary>
        /// The function of the thread of scanning.
        /// </summary>
        private void processingThreadWorker()
        {
            // Each pass handles at most one scan task or one file, then starts over, so pending
            // scans always come before files; the finally blocks run on continue and break too,
            // clearing the current name and notifying the folder.
            try
            {
                Logger.WriteEntry(LogEventType.Information, Substitute(key_MonitorStarted));

                // WaitAny returns the lowest index when several handles are signalled, so a stop
                // takes precedence over a wake-up.
                var monitorHandles = new WaitHandle[] { _stopEvent, _continueEvent };
                ScanProcessState = ProcessingState.Active;
                ProcessingStarted = true;
                EnqueueAll();
                // Kept across passes, so round-robin selection continues from the folder served
                // last.
                int index = 0;
                while (true)
                {
                    // Cleared at the start of each pass, before looking for work, so only a Set
                    // made after this point ends the wait below early.
                    _continueEvent.Reset();
                    FSTask task;
                    if (dequeueScanTask(out task))
                    {
                        // Tasks are dropped when the owner is missing or not alive or the folder
                        // is not alive; the try below is not entered, so OnCompleteScanTask is not
                        // called for them.
                        var pf = task.folder.Owner;
                        if (pf == null)
                            continue;
                        if (!pf.IsAlive)
                            continue;
                        if (!task.folder.IsAlive)
                            continue;
                        try
                        {
                            CurrentFolderName = task.folder.FullName;

                            pf.ExecuteScanTask(task, _stopEvent, 0);
                            // A short stop check after every scan task; continue returns to look
                            // for more scan tasks before any file is taken.
                            if (_stopEvent.WaitOne(100))
                                break;
                            continue;
                        }
                        finally
                        {
                            CurrentFolderName = null;
                            pf.OnCompleteScanTask();
                        }
                    }

                    FSFile file;
                    if (dequeueFileTask(out file, ref index))
                    {
                        var pf = file.Owner;
                        if (pf == null)
                            continue;
                        if (!pf.IsAlive)
                            continue;
                        {
                            try
                            {
                                CurrentFileName = file.FullName;

                                var info = new FileInfo(file.FullName);
                                info.Refresh();

                                // Each file waits FileProcessingTimeout before processing; a stop
                                // during this wait exits at once, and the finally block still
                                // runs.
                                if (_stopEvent.WaitOne(FileProcessingTimeout))
                                    break;

                                pf.ProcessFile(file, info, _stopEvent, 25);
                                continue;
                            }
                            finally
                            {
                                pf.OnProcessFileComplete();
                                CurrentFileName = null;
                                // After every file, folders with higher priority than the one just
                                // served are restarted, so their new files are taken before lower
                                // ones continue.
                                rescanFoldersWithHigherPriority(index);
                            }
                        }
                    }

                    // Shown as the current file while the worker waits, and cleared once the wait
                    // ends without a stop.
                    CurrentFileName = "...";
                    var stopRequested = false;
                    switch (WaitHandle.WaitAny(monitorHandles, ScanStepTimeout))
                    {
                        case 0:
                            // Stop the scanning progress.
                            stopRequested = true;
                            break;
                        // A wake-up sends the loop straight back to dequeuing, without
                        // re-enqueuing.
                        case 1:
                            // New folders arrived.
                            break;
                        // No signal within ScanStepTimeout: all existing folders are restarted,
                        // giving a periodic full rescan.
                        case WaitHandle.WaitTimeout:
                            EnqueueAll();
                            break;
                        default:
                            break;
                    }
                    if (stopRequested)
                        break;
                    CurrentFileName = null;
                }

                lock (_foldersList)
                {
                    // Every folder is stopped, walking the list from last to first, while the lock
                    // is held.
                    int i = _foldersList.Count;
                    while (i > 0)
                    {
                        ProcessingFolder pf = _foldersList[--i];
                        pf.StopProcessing();
                    }
                }

            }
            finally
            {
                // Runs even when the loop throws, so the state always returns to Inactive and the
                // finished message is written to both log outputs.
                CurrentFolderName = null;
                CurrentFileName = null;
                ScanProcessState = ProcessingState.Inactive;
                ProcessingStarted = false;
                var msg = Substitute(key_MonitorFinished);
                Logger.LogOperation(msg);
                Logger.WriteEntry(LogEventType.Information, msg);
            }
        }

        /// <summary>
        /// Launch of the thread of scanning.
        /// </summary>
        public void StartProcessing()
        {
            // Set before the thread exists; a failed start below puts it back to false and
            // ScanProcessState back to Inactive.
            ProcessingStarted = true;
            try
            {
                var msg = Substitute(key_StartingMonitor);
                Logger.LogOperation(msg);
                Logger.WriteEntry(LogEventType.Information, msg);

                // Must be reset before the thread starts; otherwise the worker would see a stop at
                // its first wait.
                _stopEvent.Reset();
                ScanProcessState = ProcessingState.Activating;
                _processingThread = new Thread(processingThreadWorker);
                // The scanning thread uses the caller's UI culture.
                _processingThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _processingThread.Start();
            }
            catch (Exception ex)
            {
                ScanProcessState = ProcessingState.Inactive;
                ProcessingStarted = false;

                var msg = Substitute(key_StartingMonitorFailure);
                Logger.LogOperation(msg);
                Logger.WriteEntry(LogEventType.Error, msg, ex);
            }
        }

        public bool StartProcessing(ProcessingFolder folder)
        {
            // Only registered folders are restarted; the wake-up makes an idle worker pick up the
            // work at once, and false means the folder was not in the list.
            lock (_foldersList)
            {
                if (_foldersList.Contains(folder))
                {
                    folder.RestartProcessing(true);
                    _continueEvent.Set();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The instrument processing protocol maintenance.
        /// </summary>
        public static ILogger Logger
        {
            // Static and shared by the single instance; the setter throws once a logger is set, so
            // it can be assigned only once.
            internal get { return _logger; }
            set
            {
                if (_logger != null)
                    throw new InvalidOperationException();
                _logger = value;
            }
        }

        /// <summary>
        /// Stops the thread of scanning.
        /// </summary>
        public void StopProcessing()
        {
            // Does nothing if no thread was started; otherwise it blocks until the worker finishes
            // its current file or scan and its finally block. It must not be called from the
            // scanning thread, for example from a CurrentFileName handler, since Join would then
            // wait on itself.
            if (_processingThread != null)
            {
                ScanProcessState = ProcessingState.Deactivating;
                _stopEvent.Set();
                _processingThread.Join();
                // The stop event stays set until the next StartProcessing resets it.
                _processingThread = null;
            }
        }

        public static void AddStringSubstitution(string key, string value)
        {
            // Writes to the shared table with no lock; a duplicate key throws, so register each
            // text once before StartProcessing uses it.
            _instance._substitutions.Add(key, value);
        }

        #endregion

        #region Localization

        #region Keys

        /// <summary>
        /// Keys under which localized texts are registered with AddStringSubstitution.
        /// </summary>
        public const string key_StartingMonitor = "StartingMonitor";
        public const string key_StartingMonitorFailure = "StartingMonitorFailure";
        public const string key_MonitorStarted = "MonitorStarted";
        public const string key_MonitorFinished = "MonitorFinished";
        public const string key_ElapsedTime = "ElapsedTime";
        #endregion

        internal static string Substitute(string key)
        {
            // Falls back to the key itself, so with no registration the log shows, for example,
            // the literal MonitorStarted.
            return _instance._substitutions.ContainsKey(key) ? _instance._substitutions[key] : key;
        }
        #endregion
    }
    #endregion
}
