/*
 * Keeps one folder's scan and normalization settings in two forms: typed values for the processing
 * code, and text for user-interface fields. Each text setter parses and range-checks its input,
 * stores any exception message as that field's error, and updates the typed value. Each typed
 * setter range-checks its value and rewrites the text. Every change raises PropertyChanged and
 * then calls checkValidChanged, which asks GetPropertyError about each field and updates IsValid.
 * Windows Forms binding reads the same per-field errors through IDataErrorInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Xml.XPath;
using SLFolderScaner.Audio;
using SLFolderScaner;

namespace SLFolderScaner
{
    /// <summary>
    /// Objects are made by the default or copy constructor, both routed through the private
    /// constructor so all text forms and IsValid are derived the same way.
    /// </summary>
    public class FolderSettings : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Reusables / statics

        /// <summary>
        /// Inclusive bounds shared by the Priority and PriorityString setters, so priorities 0
        /// through 10 are accepted.
        /// </summary>
        public static uint MinPriority = 0, MaxPriority = 10;

        #endregion Reusables / statics

        /// <summary>
        /// Fills the fields directly, bypassing the setters, so no range checks run and no events
        /// are raised; the text forms are produced with ToString, and all error fields start null.
        /// The closing checkValidChanged therefore computes IsValid from the folder path alone: the
        /// default constructor passes a null path, GetPropertyError reports "Directory path is
        /// undefined.", and IsValid stays false.
        /// </summary>
        private FolderSettings(ProcessingFolder owner, string folderPath, bool scanDeep, bool limitDataRate, uint? dataRateLimit, SoundNormalizationMode normalizationMode, double soundLevel, double soundLevelBS1770, uint? priority)
        {
            // Once an owner is attached, the data rate limit and priority must hold values.
            Debug.Assert(null == owner || dataRateLimit.HasValue);
            Debug.Assert(null == owner || priority.HasValue);
            this._owner = owner;

            this._folderPath = folderPath;

            this._scanDeep = scanDeep;
            this._limitDataRate = limitDataRate;

            this._dataRateLimit = dataRateLimit;
            this._dataRateLimitString = _dataRateLimit.ToString();

            this._soundNormalizationMode = normalizationMode;

            this._soundLevel = soundLevel;
            this._soundLevelString = _soundLevel.ToString();

            this._soundLevelBS1770 = soundLevelBS1770;
            this._soundLevelStringBS1770 = _soundLevelBS1770.ToString();

            this._priority = priority;
            this._priorityString = _priority.ToString();

            checkValidChanged();
        }

        /// <summary>
        /// Copy.
        /// </summary>
        public FolderSettings(FolderSettings source)
            : this(
            source._owner,
            source._folderPath,
            source._scanDeep,
            source._limitDataRate,
            source._dataRateLimit,
            source._soundNormalizationMode,
            source._soundLevel,
            source._soundLevelBS1770,
            source._priority
            )
        {


        }

        /// <summary>
        /// Create default settings.
        /// </summary>
        public FolderSettings()
            : this(
            null,
            null,
            true,
            false,
            SoundLevelNormalizer.MaxDataRate,
            SoundNormalizationMode.BS1770,
            SoundLevelNormalizer.dBSoundLevelMax,
            SoundLevelNormalizer.dBSoundLevelBS1770Default,
            MinPriority)
        {

        }

        /// <summary>
        /// Cached once in the static constructor; their PropertyName strings are also the keys
        /// GetPropertyError compares against.
        /// </summary>
        private readonly static System.ComponentModel.PropertyChangedEventArgs _pcea_FolderPath, _pcea_ProcessingMode,
            _pcea_LimitDataRate,
            _pcea_Priority, _pcea_PriorityString,
            _pcea_DataRateLimit, _pcea_DataRateLimitString,
            _pcea_ScanDeep,
            _pcea_SoundNormalizationMode,
            _pcea_SoundLevel, _pcea_SoundLevelString,
            _pcea_SoundLevelBS1770, _pcea_SoundLevelStringBS1770,
            _pcea_IsValid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProcessingFolder _owner;
        /// <summary>
        /// Processing folder that owns these settings.
        /// </summary>
        public ProcessingFolder Owner
        {
            get { return _owner; }
            // The owner can be set only once; a second assignment throws even if it repeats the
            // same owner. A copy made by the copy constructor already carries its source's owner,
            // so this setter throws on such a copy.
            internal set
            {
                if (null != _owner)
                {
                    throw new InvalidOperationException();
                }

                _owner = value;

                checkValidChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _folderPath;
        /// <summary>
        /// Path to scan.
        /// </summary>
        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                // An unchanged path raises no event and skips the validation pass.
                if (_folderPath == value) { return; }
                _folderPath = value;
                OnPropertyChanged(_pcea_FolderPath);

                checkValidChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _scanDeep;
        /// <summary>
        /// True means "All Subdirectories" processing mode.
        /// </summary>
        public bool ScanDeep
        {
            get { return _scanDeep; }
            set
            {
                if (_scanDeep == value) { return; }
                _scanDeep = value;
                OnPropertyChanged(_pcea_ScanDeep);

                // ProcessingMode is computed from _scanDeep, so bound controls showing it are told
                // to refresh too.
                OnPropertyChanged(_pcea_ProcessingMode);

                checkValidChanged();
            }
        }
        /// <summary>
        /// "Flat" or "SubDirs" processing mode.
        /// </summary>
        public FolderProcessingMode ProcessingMode
        {
            get
            {
                // A bool has only the two handled values, so the default branch cannot be reached.
                switch (_scanDeep)
                {
                    case true:
                        return FolderProcessingMode.Deep;
                    case false:
                        return FolderProcessingMode.Flat;
                    default:
                        Debug.Assert(false);
                        throw new InvalidOperationException();
                }
            }
            set
            {
                // Goes through ScanDeep, so the equality check, both notifications and validation
                // all happen there; an undefined enum value throws.
                switch (value)
                {
                    case FolderProcessingMode.Deep:
                        this.ScanDeep = true;
                        return;
                    case FolderProcessingMode.Flat:
                        this.ScanDeep = false;
                        return;
                    default:
                        Debug.Assert(false);
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool _limitDataRate;
        /// <summary>
        /// Is data rate limit on/off.
        /// </summary>
        public bool LimitDataRate
        {
            get { return _limitDataRate; }
            set
            {
                if (_limitDataRate == value) { return; }
                _limitDataRate = value;
                OnPropertyChanged(_pcea_LimitDataRate);

                checkValidChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public uint? _priority;
        /// <summary>
        /// Processing Priority.
        /// </summary>
        public uint? Priority
        {
            get { return _priority; }
            set
            {
                // Comparisons with a null nullable are false, so null passes this check and is
                // stored. The text is rebuilt from the number and any parse error is cleared.
                if (value < MinPriority || value > MaxPriority) { throw new ArgumentOutOfRangeException(); }//null < min
                if (_priority == value) { return; }

                _priority = value;

                var oldPS = _priorityString;
                _priorityString = _priority.ToString();
                _priorityError = null;

                OnPropertyChanged(_pcea_Priority);

                if (oldPS != _priorityString)
                {
                    OnPropertyChanged(_pcea_PriorityString);
                }

                checkValidChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string _priorityString;
        /// <summary>
        /// Processing Priority. String form is for use in user interface.
        /// </summary>
        public string PriorityString
        {
            get { return _priorityString; }
            set
            {
                // Identical text is ignored, so re-entering the same invalid text neither
                // re-parses it nor raises events.
                if (_priorityString == value) { return; }
                _priorityString = value;

                OnPropertyChanged(_pcea_PriorityString);

                try
                {
                    // Any failure lands in the catch. For example, "abc" throws FormatException,
                    // "-1" throws OverflowException and null throws ArgumentNullException; "11"
                    // parses but fails the 0–10 check. In each case the message becomes the error
                    // and Priority becomes null.
                    var v = uint.Parse(value);
                    if (v < MinPriority || v > MaxPriority) { throw new ArgumentOutOfRangeException(); }
                    _priority = v;
                    _priorityError = null;
                }
                catch (Exception ex)
                {
                    _priorityError = ex.Message;
                    _priority = null;
                }

                // Raised on success and failure alike, because the typed value changes in both
                // cases.
                OnPropertyChanged(_pcea_Priority);

                checkValidChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _priorityError;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _dataRateLimitString;
        /// <summary>
        /// Data rate limit value. String form is for use in user interface.
        /// </summary>
        public string DataRateLimitString
        {
            get { return _dataRateLimitString; }
            set
            {
                // Follows the same pattern as PriorityString, with the range taken from
                // SoundLevelNormalizer's data rate bounds. A parse failure sets DataRateLimit to
                // null.
                if (_dataRateLimitString == value) { return; }
                _dataRateLimitString = value;

                OnPropertyChanged(_pcea_DataRateLimitString);

                try
                {
                    var v = uint.Parse(value);
                    if (v < SoundLevelNormalizer.MinDataRate || v > SoundLevelNormalizer.MaxDataRate) { throw new ArgumentOutOfRangeException(); }
                    // Writes the field directly, so DataRateLimitString keeps exactly what the
                    // user typed instead of being reformatted.
                    _dataRateLimit = v;
                    _dataRateLimitError = null;

                }
                catch (Exception ex)
                {
                    _dataRateLimitError = ex.Message;
                    _dataRateLimit = null;
                }

                OnPropertyChanged(_pcea_DataRateLimit);

                checkValidChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _dataRateLimitError;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint? _dataRateLimit;
        /// <summary>
        /// Data rate limit value.
        /// </summary>
        public uint? DataRateLimit
        {
            get { return _dataRateLimit; }
            set
            {
                // As with Priority, a null value skips this range check because the lifted
                // comparisons are false.
                if (value < SoundLevelNormalizer.MinDataRate || value > SoundLevelNormalizer.MaxDataRate) { throw new ArgumentOutOfRangeException(); }
                if (_dataRateLimit == value) { return; }

                _dataRateLimit = value;

                // The text is rebuilt from the number and any parse error is cleared. The text
                // event fires only when the text actually changed, so typed input that already
                // formats to the same string causes no refresh.
                var oldDRLS = _dataRateLimitString;
                _dataRateLimitString = _dataRateLimit.ToString();
                _dataRateLimitError = null;

                OnPropertyChanged(_pcea_DataRateLimit);

                if (oldDRLS != _dataRateLimitString)
                {
                    OnPropertyChanged(_pcea_DataRateLimitString);
                }

                checkValidChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SoundNormalizationMode _soundNormalizationMode;
        /// <summary>
        /// A mode of normalization sound level.
        /// </summary>
        public SoundNormalizationMode SoundNormalizationMode
        {
            get { return _soundNormalizationMode; }
            set
            {
                // Only the change event is raised; validation is not rerun, because
                // GetPropertyError has no rule for this property.
                if (_soundNormalizationMode == value) { return; }
                _soundNormalizationMode = value;
                OnPropertyChanged(_pcea_SoundNormalizationMode);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _soundLevelString;
        /// <summary>
        /// A value of sound level. String form is for use in user interface.
        /// </summary>
        public string SoundLevelString
        {
            get { return _soundLevelString; }
            set
            {
                // Has no equality shortcut, so every assignment re-parses and raises both events.
                _soundLevelString = value;

                try
                {
                    // double.Parse uses the current culture, so the accepted decimal separator
                    // follows the user's regional settings.
                    var dbl = double.Parse(value);
                    if (dbl < SoundLevelNormalizer.dBSoundLevelMin || dbl > SoundLevelNormalizer.dBSoundLevelMax) { throw new ArgumentOutOfRangeException(); }
                    _soundLevel = dbl;
                    _soundLevelError = null;
                }
                catch (Exception ex)
                {
                    // SoundLevel is a plain double, so on failure it keeps its last valid value;
                    // only the error text marks the input as bad. For example, entering "abc"
                    // after a valid level leaves the level unchanged and makes IsValid false.
                    _soundLevelError = ex.Message;
                }

                OnPropertyChanged(_pcea_SoundLevelString);
                OnPropertyChanged(_pcea_SoundLevel);

                checkValidChanged();
            }
        }
        private string _soundLevelError;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _soundLevel;
        /// <summary>
        /// A value of sound level.
        /// </summary>
        public double SoundLevel
        {
            get
            {
                return _soundLevel;
            }
            set
            {
                if (value < SoundLevelNormalizer.dBSoundLevelMin || value > SoundLevelNormalizer.dBSoundLevelMax) { throw new ArgumentOutOfRangeException(); }
                // Exact floating-point equality; a value that differs only slightly is treated as
                // a change.
                if (_soundLevel == value) { return; }
                _soundLevel = value;

                // Setting a number replaces whatever the user had typed with its ToString form and
                // clears the pending parse error, so a valid assignment also makes the field valid
                // again.
                var oldSLS = _soundLevelString;
                _soundLevelString = _soundLevel.ToString();
                _soundLevelError = null;

                OnPropertyChanged(_pcea_SoundLevel);
                if (oldSLS != _soundLevelString)
                {
                    OnPropertyChanged(_pcea_SoundLevelString);
                }

                checkValidChanged();
            }
        }

        /// <summary>
        /// Public, assignable copy of the normalizer's default BS.1770 level.
        /// </summary>
        public static double DefaultSoundLevelBS1770 = SoundLevelNormalizer.dBSoundLevelBS1770Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _soundLevelStringBS1770;
        /// <summary>
        /// A value of sound level for BS17.70-3 standard. String form is for use in user interface.
        /// </summary>
        public string SoundLevelStringBS1770
        {
            get { return _soundLevelStringBS1770; }
            set
            {
                // Same flow as SoundLevelString, but checked against the BS.1770 minimum and
                // maximum. On failure the last valid SoundLevelBS1770 is kept.
                _soundLevelStringBS1770 = value;

                try
                {
                    var dbl = double.Parse(value);
                    if (dbl < SoundLevelNormalizer.dBSoundLevelBS1770Min || dbl > SoundLevelNormalizer.dBSoundLevelBS1770Max) { throw new ArgumentOutOfRangeException(); }
                    _soundLevelBS1770 = dbl;
                    _soundLevelErrorBS1770 = null;
                }
                catch (Exception ex)
                {
                    _soundLevelErrorBS1770 = ex.Message;
                }

                OnPropertyChanged(_pcea_SoundLevelStringBS1770);
                OnPropertyChanged(_pcea_SoundLevelBS1770);

                checkValidChanged();
            }
        }
        private string _soundLevelErrorBS1770;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _soundLevelBS1770;
        /// <summary>
        /// A value of sound level for BS17.70-3 standard.
        /// </summary>
        public double SoundLevelBS1770
        {
            get
            {
                return _soundLevelBS1770;
            }
            set
            {
                if (value < SoundLevelNormalizer.dBSoundLevelBS1770Min || value > SoundLevelNormalizer.dBSoundLevelBS1770Max) { throw new ArgumentOutOfRangeException(); }
                if (_soundLevelBS1770 == value) { return; }

                _soundLevelBS1770 = value;

                // Mirrors SoundLevel: the text is regenerated, the error is cleared, and the text
                // event fires only if the string differs.
                var oldSLS = _soundLevelStringBS1770;
                _soundLevelStringBS1770 = _soundLevelBS1770.ToString();
                _soundLevelErrorBS1770 = null;

                OnPropertyChanged(_pcea_SoundLevelBS1770);
                if (oldSLS != _soundLevelStringBS1770)
                {
                    OnPropertyChanged(_pcea_SoundLevelStringBS1770);
                }

                checkValidChanged();
            }
        }

        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized accessors lock on this instance, so subscriptions from different
            // threads cannot lose each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._propertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._propertyChanged -= value; }
        }
        private void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Copies the delegate to a local first, so a handler removed on another thread between
            // the null check and the call cannot cause a null invocation. Handlers run on the
            // calling thread.
            PropertyChangedEventHandler e = this._propertyChanged;
            if (e != null) { e(this, args); }
        }

        #region Validation

        static FolderSettings()
        {
            // The names must match the public property names exactly, since binding matches change
            // events by name and GetPropertyError is keyed by these strings.
            _pcea_FolderPath = new System.ComponentModel.PropertyChangedEventArgs("FolderPath");
            _pcea_ProcessingMode = new PropertyChangedEventArgs("ProcessingMode");

            _pcea_LimitDataRate = new PropertyChangedEventArgs("LimitDataRate");

            _pcea_Priority = new System.ComponentModel.PropertyChangedEventArgs("Priority");
            _pcea_PriorityString = new System.ComponentModel.PropertyChangedEventArgs("PriorityString");
            _pcea_DataRateLimit = new System.ComponentModel.PropertyChangedEventArgs("DataRateLimit");
            _pcea_DataRateLimitString = new System.ComponentModel.PropertyChangedEventArgs("DataRateLimitString");

            _pcea_ScanDeep = new System.ComponentModel.PropertyChangedEventArgs("ScanDeep");

            _pcea_SoundNormalizationMode = new System.ComponentModel.PropertyChangedEventArgs("SoundNormalizationMode");
            _pcea_SoundLevel = new System.ComponentModel.PropertyChangedEventArgs("SoundLevel");
            _pcea_SoundLevelString = new System.ComponentModel.PropertyChangedEventArgs("SoundLevelString");
            _pcea_SoundLevelBS1770 = new System.ComponentModel.PropertyChangedEventArgs("SoundLevelBS1770");
            _pcea_SoundLevelStringBS1770 = new System.ComponentModel.PropertyChangedEventArgs("SoundLevelStringBS1770");

            _pcea_IsValid = new System.ComponentModel.PropertyChangedEventArgs("IsValid");
        }

        /// <summary>
        /// Recomputes IsValid from every field's error. FolderPath, ProcessingMode, ScanDeep and
        /// LimitDataRate contribute through GetPropertyError; those without a rule there always
        /// yield null. The folder check reads the disk, so each property change costs a directory
        /// lookup.
        /// </summary>
        private void checkValidChanged()
        {
            this.IsValid =
                null == GetPropertyError(_pcea_FolderPath.PropertyName) &&
                null == GetPropertyError(_pcea_ProcessingMode.PropertyName) &&

                null == GetPropertyError(_pcea_LimitDataRate.PropertyName) &&
                null == GetPropertyError(_pcea_DataRateLimit.PropertyName) &&

                null == GetPropertyError(_pcea_SoundLevel.PropertyName) &&
                null == GetPropertyError(_pcea_SoundLevelString.PropertyName) &&
                null == GetPropertyError(_pcea_SoundLevelBS1770.PropertyName) &&
                null == GetPropertyError(_pcea_SoundLevelStringBS1770.PropertyName) &&

                null == GetPropertyError(_pcea_ScanDeep.PropertyName) &&
                null == GetPropertyError(_pcea_Priority.PropertyName);
        }

        /// <summary>
        /// Run property validation.
        /// </summary>
        public bool EnsureIsValid()
        {
            // Reruns validation before answering, because the folder may have been created or
            // removed since the last change and no event would report that.
            checkValidChanged();
            return this.IsValid;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _valid;
        public bool IsValid
        {
            get { return _valid; }
            private set
            {
                // PropertyChanged for IsValid fires only on a real transition, so repeated
                // validation passes stay quiet.
                if (_valid == value) { return; }
                _valid = value;
                OnPropertyChanged(_pcea_IsValid);
            }
        }

        /// <summary>
        /// No whole-object message is reported; errors are given per field only.
        /// </summary>
        string IDataErrorInfo.Error { get { return null; } }
        string IDataErrorInfo.this[string propertyName] { get { return GetPropertyError(propertyName); } }
        /// <summary>
        /// The typed and text names of each field share one error, so a control bound to either one
        /// shows the same message. Names without a rule, including ProcessingMode and ScanDeep,
        /// return null.
        /// </summary>
        private string GetPropertyError(string propertyName)
        {
            if (propertyName == _pcea_FolderPath.PropertyName)
            {
                try
                {
                    // Checked before GetFullPath, so a null or empty path reports a readable
                    // message instead of an exception.
                    if (string.IsNullOrEmpty(_folderPath)) { return "Directory path is undefined."; }
                    // Relative paths resolve against the process's current directory. Malformed
                    // paths make GetFullPath throw, and that exception's message becomes the
                    // error.
                    var path = Path.GetFullPath(_folderPath);
                    if (!Directory.Exists(path)) { return "Directory is not found."; }
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                return null;
            }
            if (propertyName == _pcea_DataRateLimit.PropertyName ||
                propertyName == _pcea_DataRateLimitString.PropertyName)
            {
                // While limiting is off, a bad limit value is ignored. Turning LimitDataRate on
                // reruns validation, so the stored parse error then makes IsValid false.
                if (!_limitDataRate) { return null; }
                return _dataRateLimitError;
            }
            if (propertyName == _pcea_Priority.PropertyName ||
                propertyName == _pcea_PriorityString.PropertyName)
            {
                return _priorityError;
            }
            if (propertyName == _pcea_SoundLevel.PropertyName ||
                propertyName == _pcea_SoundLevelString.PropertyName)
            {
                return _soundLevelError;
            }
            if (propertyName == _pcea_SoundLevelBS1770.PropertyName ||
                propertyName == _pcea_SoundLevelStringBS1770.PropertyName)
            {
                return _soundLevelErrorBS1770;
            }
            return null;
        }

        #endregion
    }
}
