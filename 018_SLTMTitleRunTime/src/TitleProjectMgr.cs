/*
 * Loads a title file and binds its deserialized title objects to a titling engine, exposing the
 * result to COM through several manager interfaces. Every Init variant logs a start message and
 * funnels into InternalInit. That method sets the language once and reads the file through
 * LoadFromStream, which calls back into DeserializeTitleObject for each object. It then calls
 * CreateTitlingEngine, which gets a server target from a manager class chosen by GUID and board
 * index, or takes a target object passed in, and hands the engine to every loaded TitleObject.
 * Dispose releases the three COM references it keeps; Uninit and every loading failure path call
 * it. Software ID checks run against the engine already created or against a temporary target
 * built only for the check.
 */
using System;
using System.Globalization;
using System.Xml;

using Marshal = System.Runtime.InteropServices.Marshal;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using ExtendedInterface.Localization;
using PritaRo;
using PritaRo.Scripting;
using PritaRo.TitleProjectProperties;

using SLTitleHelperLib;
using SLTOOLKITLib;
using LogotypeLib;
using Win32;

namespace SLTMTitleRunTime
{
    /// <summary>
    /// This is a title file manager wich is wrapped by a COM object (ISLTMTitleRunTimeMgr)
    /// It's a just wrapper on TitleObjectCollection for some properties which can be called after deserializing a title file.
    /// </summary>
    [ComVisible(true)]
    [Guid("9657B01D-9F5E-4018-A5F4-C8FDBD56D685")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TitleProjectMgr : TitleProjectBase,
        ISLTMTitleRunTimeMgr, ISLTMTitleRunTimeMgr2, ISLTMTitleLog, ISLTMTitleRunTimeMgr3, ISLTMTitleRunTimeMgr4, ISLTMWarnings, ISLTMTitleSecurity,
        ISLTMTitleScriptDebug, ISLTMTitleAudio, ISLTMTitlePrimaryInit
    {
        /// <summary>
        /// -1 means no language has been chosen yet, and InternalInit then takes the thread locale;
        /// PrimaryInit with a non-negative value sets the language first and prevents that.
        /// </summary>
        protected int _lcid = -1;
        protected string _guardEventName = String.Empty;

        /// <summary>
        /// These are manager class GUIDs that _targetsInfo maps to display-name keys;
        /// _serverTargetMgrClassGuid below has the same value as the first one.
        /// </summary>
        protected static readonly Guid _SLTMTitleServerTargetMgr = new Guid(0xdd02fc80, 0x7d6e, 0x440b, 0xbf, 0x32, 0x1a, 0x29, 0x77, 0x4d, 0xdc, 0x1a);
        protected static readonly Guid _SLTMTitleCTV1ServerTargetMgr = new Guid(0xc23977fa, 0x73aa, 0x46f9, 0x9f, 0xcf, 0xa6, 0x89, 0x53, 0xf2, 0xd7, 0x08);
        protected static readonly Guid _SLTMTitleCTV2ServerTargetMgr = new Guid(0xa604a024, 0x60f4, 0x4674, 0xa7, 0x6e, 0x3d, 0x42, 0x29, 0xc4, 0x0d, 0xa0);
        protected static readonly Guid _SLTMTitleArtServerTargetMgr = new Guid(0x4acf2000, 0x688a, 0x4cfe, 0xb5, 0x24, 0x1a, 0xfb, 0x65, 0x71, 0x36, 0xab);
        protected static readonly Guid _SLTMTitleBackServerTargetMgr = new Guid(0xbb94349b, 0xd939, 0x459f, 0x80, 0xd7, 0x12, 0xaf, 0x07, 0x26, 0xaa, 0xcb);
        protected static readonly Guid _SLTMTitleNoPremultServerTargetMgr = new Guid(0xabcce56a, 0xc309, 0x4fc8, 0x93, 0x71, 0x0f, 0x58, 0xcb, 0xaa, 0xac, 0x68);
        
        /// <summary>
        /// These use the hexadecimal structure string form, which the Guid string constructor
        /// accepts as an alternative to the dashed form.
        /// </summary>
        protected static readonly Guid _DSTitleFilterMgr = new Guid("{0x73DA552F,0x4946,0x4670,{0x84,0x84,0x95,0x8F,0x97,0xA2,0x23,0xF2}}");
        protected static readonly Guid _DVMTitleTargetMgr = new Guid("{0xCA5260BE,0x10C2,0x438A,{0xB5,0xA5,0x94,0x23,0x7C,0x05,0x83,0x17}}");
        protected static readonly Guid _FDExtTitleFilterMgr = new Guid("{0xBAFE501E,0x4874,0x4EF9,{0x8E,0xF3,0x22,0xD8,0xF3,0x97,0xDC,0x82}}");

        /// <summary>
        /// Pairs a manager class GUID with the localization key used to name boards served by that
        /// manager.
        /// </summary>
        private class TitleTargetInfo
        {
            public readonly Guid mgr;
            public readonly string name;

            public TitleTargetInfo(Guid guid, string name)
            {
                this.mgr = guid;
                this.name = name;
            }
        }

        /// <summary>
        /// Lookup table for GetNameFromGuid. Six managers share one key, so their boards get the
        /// same localized name and differ only by the index suffix.
        /// </summary>
        private readonly TitleTargetInfo[] _targetsInfo =
        { 
            new TitleTargetInfo(_SLTMTitleServerTargetMgr, "FD300Board"),
            new TitleTargetInfo(_SLTMTitleCTV1ServerTargetMgr, "FD300Board"),
            new TitleTargetInfo(_SLTMTitleCTV2ServerTargetMgr, "FD300Board"),
            new TitleTargetInfo(_SLTMTitleArtServerTargetMgr, "FD300Board"),
            new TitleTargetInfo(_SLTMTitleBackServerTargetMgr, "FD300Board"),
            new TitleTargetInfo(_SLTMTitleNoPremultServerTargetMgr, "FD300Board"),
            
            new TitleTargetInfo(_DSTitleFilterMgr, "Videoprocessor"),
            new TitleTargetInfo(_DVMTitleTargetMgr, "DVMBoard"),
            new TitleTargetInfo(_FDExtTitleFilterMgr, "FDExtBoard"),
        };

        /// <summary>
        /// A table match returns the localized key text plus " #index". An unknown non-empty GUID
        /// gives the unknown-board text, the GUID in braces and the index; Guid.Empty gives the
        /// unknown-board text and the index only. For example, the ISLTMTitleRunTimeMgr3 path
        /// passes Guid.Empty and -1, which yields the unknown-board text followed by " #-1".
        /// </summary>
        protected string GetNameFromGuid(Guid serverTargetMgr, int index)
        {
            foreach (TitleTargetInfo targetInfo in _targetsInfo)
            {
                if (targetInfo.mgr == serverTargetMgr)
                    return String.Format("{0} #{1}", LocalizationManager.Inst.GetString(typeof(TitleProjectMgr), targetInfo.name), index);
            }
            if (serverTargetMgr != Guid.Empty)
                return String.Format("{0} {1} #{2}", Properties.Resources.UnknownBoard, serverTargetMgr.ToString("B"), index);

            return String.Format("{0} #{1}", Properties.Resources.UnknownBoard, index);
        }

        /// <summary>
        /// Engine references created in CreateTitlingEngine and released in Dispose; _iTitleTarget
        /// is also the object that CheckSoftwareID(int) queries.
        /// </summary>
        private ISLTitleTarget _iTitleTarget = null;
        private SLTitleServerLib.ISLTitleServerTarget _iTitleServerTarget = null;
        private ISLResourceHolder _iResourceHolder = null;

        /// <summary>
        /// Builds a fresh target and resource holder, then picks the server target. With a
        /// non-empty manager GUID, the passed titleServerTarget is overwritten by the manager's
        /// target for boardIndex; with Guid.Empty, the passed object is used as is. Failures in the
        /// manager steps are rethrown as SLException carrying the board name, unless they already
        /// are SLException. Any failure at all disposes this manager before rethrowing.
        /// </summary>
        protected void CreateTitlingEngine(int boardIndex, Guid serverTargetMgrClassGuid, object titleServerTarget) //throws(new Exceptions);
        {
            try
            {
                _iTitleTarget = new SLTitleTargetClass();
                _iResourceHolder = new SLResourceHolderClass();

                string tagetName = GetNameFromGuid(serverTargetMgrClassGuid, boardIndex);
                try
                {
                    if (serverTargetMgrClassGuid != Guid.Empty)
                    {
                        ISLTitleServerTargetMgr castTitleServerTargetMgr = null;
                        // The manager class is instantiated from its GUID through the registry; if
                        // that class does not implement ISLTitleServerTargetMgr, the cast throws
                        // and the exception is wrapped in SLException below.
                        castTitleServerTargetMgr = (ISLTitleServerTargetMgr)ComRegistry.ClassRegistry.CreateInstance(serverTargetMgrClassGuid);
                        // The extended interface is optional; when it is present and returns a
                        // non-empty description, that text replaces the table-based name used in
                        // error messages.
                        ISLTitleServerTargetMgrExt titleServerTargetMgrExt = castTitleServerTargetMgr as ISLTitleServerTargetMgrExt;
                        if (titleServerTargetMgrExt != null)
                        {
                            String strTargetInfo;
                            sbyte developerMode;

                            titleServerTargetMgrExt.get_TargetInfoByIndex(boardIndex, out strTargetInfo, out developerMode);
                            tagetName = String.IsNullOrEmpty(strTargetInfo)? tagetName : strTargetInfo;
                        }
                        castTitleServerTargetMgr.get_TargetByIndex(boardIndex, out titleServerTarget);
                    }
                }
                catch (SLException) { throw; }
                catch(Exception e)
                    { throw new SLException(TitleLog, String.Format(Properties.Resources.TargetConnectErrorName, tagetName, e.Message), e); }


                // If neither source produced a target, loading ends with ArgumentNullException,
                // which the outer catch turns into Dispose plus rethrow.
                if (titleServerTarget != null)
                {
                    _iTitleTarget.ConnectPearTarget(titleServerTarget);
                    _iTitleServerTarget = (SLTitleServerLib.ISLTitleServerTarget)titleServerTarget;
                }
                else
                    throw new ArgumentNullException();


                // Engine objects go to the base first, then to each loaded object; the items
                // already exist because InternalInit loads the file before calling here.
                base.Init(_iTitleTarget, _iResourceHolder);
                foreach (TitleObjectBase item in this.Items)
                {
                    // Items produced by DeserializeTitleObject are TitleObject instances; an item
                    // of any other type would make this cast throw.
                    TitleObject titleObject = (TitleObject)(object)item;
                    titleObject.SetTitlingEngine(_iTitleServerTarget, _iTitleTarget, _iResourceHolder);
                }
            }
            catch (ProcessedException) { Dispose(); throw; }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// Releases the three COM references only on the first call and ignores any error during
        /// release. It always passes on to the base Dispose, so both the failure paths and Uninit
        /// can call it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (_iTitleTarget != null)
                    {
                        if (Marshal.IsComObject(_iTitleTarget)) Marshal.ReleaseComObject(_iTitleTarget);
                        _iTitleTarget = null;
                    }
                    if (_iTitleServerTarget != null)
                    {
                        if (Marshal.IsComObject(_iTitleServerTarget)) Marshal.ReleaseComObject(_iTitleServerTarget);
                        _iTitleServerTarget = null;
                    }
                    if (_iResourceHolder != null)
                    {
                        if (Marshal.IsComObject(_iResourceHolder)) Marshal.ReleaseComObject(_iResourceHolder);
                        _iResourceHolder = null;
                    }
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        #region ISLTMTitleRunTimeMgr Members
        /// <summary>
        /// Default manager GUID for the board-index overloads; it has the same value as
        /// _SLTMTitleServerTargetMgr, so GetNameFromGuid names it from the first table entry.
        /// </summary>
        private Guid _serverTargetMgrClassGuid = new Guid("DD02FC80-7D6E-440B-BF32-1A29774DDC1A");

        public void Init(string fileName, int boardIndex)
        {
            Init(fileName, boardIndex, ref _serverTargetMgrClassGuid);
        }

        /// <summary>
        /// The log shows the board 1-based, so boardIndex 0 is written as 1. Loading uses
        /// zOrderBase 0 and no passed target, so the engine must come from targetGuid.
        /// </summary>
        public void Init(string fileName, int boardIndex, ref Guid targetGuid)
        {
            TitleLog.TraceState(String.Format(Properties.Resources.LogBeginLoadFile, fileName, boardIndex + 1, targetGuid.ToString(), 0));
            InternalInit(fileName, boardIndex, targetGuid, null/*titleTarget*/, 0/*zOrderBase*/);
        }

        /// <summary>
        /// Sets this assembly's resource culture before the base one, so both resource sets switch
        /// to the same language.
        /// </summary>
        public override CultureInfo ResourceCulture
        {
            set
            {
                Properties.Resources.Culture = value;
                base.ResourceCulture = value;
            }
        }

        /// <summary>
        /// The language is settled before loading, ReInit runs before the file is read, the
        /// destination file name is published before deserialization, and the engine is created
        /// only after the items exist. The using block closes the stream even if LoadFromStream
        /// throws. A ProcessedException is logged and rethrown unchanged; any other exception is
        /// logged, shown through Error.Show and wrapped in ProcessedException, so callers see one
        /// exception type after disposal.
        /// </summary>
        protected void InternalInit(string fileName, int boardIndex, Guid targetGuid, object titleTarget, int zOrderBase)
        {
            try
            {
                if (_lcid < 0)
                {
                    _lcid = Win32.Kernel.GetThreadLocale();
                    SetPrimaryLanguage(_lcid);
                }

                ReInit();
                PritaRo.TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;

                using (System.IO.FileStream file = System.IO.File.OpenRead(fileName))
                    this.LoadFromStream(file, zOrderBase);

                CreateTitlingEngine(boardIndex, targetGuid, titleTarget);
            }
            catch (ProcessedException)
            {
                Dispose();
                TitleLog.TraceState(String.Format(Properties.Resources.LogLoadFileFailed, fileName));
                throw;
            }
            catch (Exception e)
            {
                Dispose();
                TitleLog.TraceState(String.Format(Properties.Resources.LogLoadFileFailed, fileName));
                Error.Show(e, "TitleProjectMgr.Init");
                throw new ProcessedException(e);
            }

            TitleLog.TraceState(String.Format(Properties.Resources.LogEndLoadFile, fileName));
        }

        /// <summary>
        /// Applies one culture to the thread's UI culture, the WinForms current culture and
        /// ResourceCulture; the CultureInfo constructor throws for an identifier it does not know.
        /// </summary>
        protected void SetPrimaryLanguage(int lcid)
        {
            CultureInfo culture = new CultureInfo(lcid);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            Application.CurrentCulture = culture;
            ResourceCulture = culture;
        }
        #endregion

        #region ISLTMTitleRunTimeMgr3 Members
        /// <summary>
        /// Loads with an externally supplied target instead of a board: board index -1 and
        /// Guid.Empty make CreateTitlingEngine skip the manager lookup and use titleTarget.
        /// </summary>
        void ISLTMTitleRunTimeMgr3.Init(string fileName, object titleTarget)
        {
            TitleLog.TraceState(String.Format(Properties.Resources.LogBeginLoadFile1, fileName, 0));
            InternalInit(fileName, -1, Guid.Empty, titleTarget, 0/*zOrderBase*/);
        }
        #endregion

        #region ISLTMTitleRunTimeMgr4 Members
        void ISLTMTitleRunTimeMgr4.Init2(string fileName, object titleTarget, int zOrderBase)
        {
            TitleLog.TraceState(String.Format(Properties.Resources.LogBeginLoadFile1, fileName, zOrderBase));
            InternalInit(fileName, -1, Guid.Empty, titleTarget, zOrderBase);
        }

        /// <summary>
        /// Same as the three-argument public Init, but with a caller-chosen zOrderBase that
        /// LoadFromStream receives.
        /// </summary>
        void ISLTMTitleRunTimeMgr4.Init(string fileName, int boardIndex, ref Guid targetGuid, int zOrderBase)
        {
            TitleLog.TraceState(String.Format(Properties.Resources.LogBeginLoadFile, fileName, boardIndex + 1, targetGuid.ToString(), zOrderBase));
            InternalInit(fileName, boardIndex, targetGuid, null/*titleTarget*/, zOrderBase);
        }
        #endregion

        public void Uninit()
        {
            Dispose();
            GC.Collect();
        }

        public int NumObjects
        {
            get { return Count; }
        }

        public string GetName(int index)
        {
            return Items[index].Name;
        }

        /// <summary>
        /// Gets an IUnknown pointer for the item and turns it back into an object for the caller.
        /// GetIUnknownForObject adds a reference, so the finally block releases that reference
        /// whether or not the conversion succeeds.
        /// </summary>
        public object GetRunTimeInterface(int index)
        {
            IntPtr pUnknown = Marshal.GetIUnknownForObject(Items[index] as TitleObject);
            try
            {
                return Marshal.GetObjectForIUnknown(pUnknown);
            }
            finally
            {
                Marshal.Release(pUnknown);
            }
        }

        /// <summary>
        /// Called for each object read from the title file. The new TitleObject is disposed on any
        /// failure. Format and overflow errors are rethrown as SLXmlException carrying the reader's
        /// current line and position, so the position in the XML can be reported.
        /// </summary>
        protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
        {
            TitleObject titleObject = new TitleObject(this);
            try
            {
                titleObject.Deserialize(reader);
            }
            catch (FormatException e)
            {
                titleObject.Dispose();
                throw new SLXmlException(TitleLog, e.Message, e, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException e)
            {
                titleObject.Dispose();
                throw new SLXmlException(TitleLog, e.Message, e, reader.LineNumber, reader.LinePosition);
            }
            catch { titleObject.Dispose(); throw; }
            return titleObject;
        }

        #region ISLTMTitleLog Members
        public void SetLogObject(object iUnknown)
        {
            base.SetLogginObjectInternal(iUnknown);
        }
        #endregion

        #region ISLTMWarnings Members
        public void SuppressWarningBoxes(bool suppress, bool ignoreWarning)
        {
            WarningBox.Suppress = suppress;
            WarningBox.IgnoreWarning = ignoreWarning;
        }
        #endregion

        public override bool CheckSoftwareIDInternal(int id)
        {
            return CheckSoftwareID(id);
        }

        #region ISLTMTitleSecurity Members
        /// <summary>
        /// The int is reinterpreted as uint, so negative IDs wrap; for example, -1 becomes
        /// 4294967295. CheckSoftwareID applies the same cast.
        /// </summary>
        public void SetSoftwareID(int nSoftID)
        {
            SoftwareID = (uint)nSoftID;
        }

        /// <summary>
        /// Checks against the engine from the loaded file. Before Init, after Uninit, or when the
        /// target lacks IDrasaNor, fIsCorrect stays 0 and the result is false.
        /// </summary>
        public bool CheckSoftwareID(int nSoftID)
        {
            int fIsCorrect = 0;
            DrasaNorLib.IDrasaNor iDrasaNor = _iTitleTarget as DrasaNorLib.IDrasaNor;
            if (iDrasaNor != null)
                iDrasaNor.CheckSoftwareID((uint)nSoftID, out fIsCorrect);
            return fIsCorrect != 0;
        }

        /// <summary>
        /// Builds its own target, independent of any loaded file, following the CreateTitlingEngine
        /// rules for a GUID versus a passed target, but throws ArgumentException when no target
        /// results.
        /// </summary>
        private bool InternalCheckSoftwareID(int nSoftID, int boardIndex, Guid serverTargetMgrClassGuid, object titleServerTarget)
        {
            ISLTitleTarget iTitleTarget = new SLTitleTargetClass();
            if (serverTargetMgrClassGuid != Guid.Empty)
            {
                ISLTitleServerTargetMgr castTitleServerTargetMgr = (ISLTitleServerTargetMgr)ComRegistry.ClassRegistry.CreateInstance(serverTargetMgrClassGuid);
                castTitleServerTargetMgr.get_TargetByIndex(boardIndex, out titleServerTarget);
            }
            if (titleServerTarget != null)
                iTitleTarget.ConnectPearTarget(titleServerTarget);
            else
                throw new ArgumentException();


            DrasaNorLib.IDrasaNor iDrasaNor = iTitleTarget as DrasaNorLib.IDrasaNor;
            int fIsCorrect = 0;
            if (iDrasaNor != null)
                iDrasaNor.CheckSoftwareID((uint)nSoftID, out fIsCorrect);

            return fIsCorrect != 0;
        }

        /// <summary>
        /// Guid.Empty is replaced by the default manager GUID, and because targetGuid is passed by
        /// ref the caller sees the replacement.
        /// </summary>
        public bool CheckSoftwareID(int nSoftID, int boardIndex, ref Guid targetGuid)
        {
            if (targetGuid == Guid.Empty)
                targetGuid = _serverTargetMgrClassGuid;

            return InternalCheckSoftwareID(nSoftID, boardIndex, targetGuid, null);
        }

        /// <summary>
        /// Uses the passed target directly; a null target makes InternalCheckSoftwareID throw
        /// ArgumentException.
        /// </summary>
        public bool CheckSoftwareID(int nSoftID, object titleTarget)
        {
            return InternalCheckSoftwareID(nSoftID, -1, Guid.Empty, titleTarget);
        }
        #endregion

        #region ISLTMTitleScriptDebug Members
        public bool EnableScriptTrace
        {
            get
            {
                return DebugScript;
            }
            set
            {
                DebugScript = value;
            }
        }
        #endregion

        #region ISLTMTitleAudio Members
        double ISLTMTitleAudio.Volume
        {
            get
            {
                return base.Volume;
            }
            set
            {
                base.Volume = value;
            }
        }

        bool ISLTMTitleAudio.Mute
        {
            get
            {
                return base.Mute;
            }
            set
            {
                base.Mute = value;
            }
        }
        #endregion

        #region ISLTMTitlePrimaryInit Members
        /// <summary>
        /// A non-negative lcid is applied at once and keeps InternalInit from reading the thread
        /// locale; a negative one leaves _lcid negative, so InternalInit still takes the thread
        /// locale.
        /// </summary>
        public virtual void PrimaryInit(int lcid, String guardEventName)
        {
            _lcid = lcid;
            _guardEventName = guardEventName;

            if (_lcid >= 0)
                SetPrimaryLanguage(_lcid);
        }
        #endregion
    }
}
