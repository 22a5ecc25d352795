/*
 * Exposes a multi-region title object to COM hosts. It plays and stops its regions, reports their
 * combined status, loop flag, task timing and play timing, applies alpha to them and shows a
 * properties window. The playback, status and info calls first offer themselves to an On… hook
 * from the base class and return early when the hook sets processed. Otherwise they convert
 * seconds to frame counts with FrameRate and fan out to each TitleRegionRunTime in Items. When
 * ChiefPresent is set, the region at the one-based ChiefElementIndex decides the result, and
 * region status and stop-time events pass its stop on to the other regions, using the duration
 * stored by the last Start, Stop or Abort.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using SLTitleServerLib;
using SLTitleHelperLib;
using SLTOOLKITLib;
using PritaRo;
using ExtendedInterface;
using ExtendedInterface.Localization;
using LogotypeLib.Extensions;
using SLTMRunTimeStatus = LogotypeLib.SLTMRunTimeStatus;
using EMediaPresent = LogotypeLib.EMediaPresent;

namespace SLTMTitleRunTime
{
    /// <summary>
    /// COM-visible class with no generated class interface, so clients reach it only through the
    /// listed interfaces. The code casts every item in Items to TitleRegionRunTime, which holds
    /// because DeserializeRegion creates only that type.
    /// </summary>
    [GuidAttribute("4e172110-7bb1-413b-890c-8e865e7af21f")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TitleObject : TitleObjectBase,
        ISLTMTitleRunTime,
        ISLTMTitleRunTime2, 
        ISLTMTitleRunTime3,
        ISLTMTitleRunTime4, 
        IPritaRoAlpha, 
        ISLTMTitleObjectProperties,
        ISLTMTitleObjectProperties2, 
        ISLTMTitleEnumElements,
        ISLTMTitleBackGroundNotify
    {
        /// <summary>
        /// Inclusive bounds checked by the Alpha setter and by Interpolate. maxAlpha is also what
        /// the Alpha getter returns when no region has an alpha interface.
        /// </summary>
        private const int minAlpha = 0;
        private const int maxAlpha = 255;
        /// <summary>
        /// Duration in frames saved by the latest Start, Stop or Abort. The region event handlers
        /// reuse it when they stop the other regions after the chief region changes.
        /// </summary>
        private int _lastDuration;

        public TitleObject(TitleProjectMgr parent) :
            base(parent)
        {
        }

        /// <summary>
        /// The modeless properties window opened by Show, guarded by lock(this). It is null when no
        /// window is open, and it is cleared when the window closes so that the next Show builds a
        /// new one.
        /// </summary>
        private PropertiesForm _form;

        /// <summary>
        /// Last position of a properties window, kept across openings. Point.Empty means none has
        /// been shown yet, so Windows chooses the start position.
        /// </summary>
        protected Point _formLocation = Point.Empty;

        /// <summary>
        /// Last size of a properties window. Size.Empty leaves the form at its own default size.
        /// </summary>
        protected Size _formSize = Size.Empty;

        /// <summary>
        /// The body runs once, guarded by disposed. On explicit disposal a running title is aborted
        /// and an open properties form is closed on its own thread. Region teardown then runs on
        /// both paths, and base.Dispose is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        // Nothing signals this event, so WaitOne below acts as a one-second pause
                        // after Abort(0) before the form is closed.
                        ManualResetEvent ss = new ManualResetEvent(false);
                        if (Status == SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN)
                        {
                            this.Abort(0);
                            ss.WaitOne(1000);
                        }
                        if (_form != null)
                        {
                            // Invoke runs the close on the form's UI thread. The OK handler runs
                            // before Dispose, so the form goes through its OK path first, and
                            // _form is cleared under the same lock that Show and
                            // PropertiesForm_Closed use.
                            _form.Invoke((Action)delegate()
                            {
                                lock (this)
                                {
                                    _form.buttonOk_Click(null, new System.EventArgs());
                                    _form.Dispose();
                                    _form = null;
                                }
                            });
                        }
                    }

                }
                catch { }
                // Sits outside the try, so the regions are released even when aborting or closing
                // the form failed. DisposeTitlingEngine swallows its own errors.
                DisposeTitlingEngine(disposing);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Создание региона
        /// </summary>
        protected override TitleRegionBase DeserializeRegion(System.Xml.XmlTextReader reader)
        {
            // Every region read from the XML becomes a TitleRegionRunTime bound to this object,
            // which is what lets the casts in the playback methods succeed.
            TitleRegionBase b;
            b = new TitleRegionRunTime(this, reader);
            return b;
        }

        #region ISLTMTitleRunTime Members
//*************************************************************************
//*************************************************************************
        public void SetTitlingEngine(ISLTitleServerTarget iTitleServerTarget,
            ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
        {
            // Only the title target and the resource holder are checked. The server target is
            // passed on to InitRegions as given.
            if(iTitleTarget == null || iResourceHolder == null)
                throw new NullReferenceException();

            try
            {
                // The target's frame size must equal this title's DX and DY. A mismatch becomes an
                // ExternalException with a localized message, which the general catch below
                // handles like any other failure.
                SLTitleHelperLib.CTargetParams param = iTitleTarget.GetTargetParams();

                if (param.m_DX != this.DX || param.m_DY != this.DY)
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleProjectBase),
                        "InvalidTargetParam",
                        Environment.NewLine, DX, DY, param.m_DX, param.m_DY);

                    throw new ExternalException(msg);
                }
                else
                {
                    base.InitRegions(iTitleServerTarget, iResourceHolder);
                }
            }
            catch (ProcessedException)
            {
                // A ProcessedException has already been reported, so the regions are released and
                // it is rethrown without asking the user again.
                DisposeTitlingEngine(true);
                throw;
            }
            catch (Exception ex)
            {
                // Other failures release the regions and empty Items, then ask the user. If the
                // user ignores the error, the call returns normally and the title continues with
                // no regions, so Status reports -1 and Start refuses to run. Answering No rethrows
                // the error wrapped in a ProcessedException.
                DisposeTitlingEngine(true);
                this.Items.Clear();

                DialogResult dr = WarningBox.Show(ex, this.Name,
                                    WarningBox.MessageType.IgnoreError);

                if (dr == DialogResult.No)
                {
                    throw new ProcessedException(ex);
                }

            }
        }

        /// <summary>
        /// Wraps UninitRegions so that teardown never throws, whether it is called from Dispose or
        /// from the error paths of SetTitlingEngine.
        /// </summary>
        private void DisposeTitlingEngine(bool disposing)
        {
            try
            {
                base.UninitRegions(disposing);
            }
            catch { }
        }
//*************************************************************************
//*************************************************************************
        public void Start(double tStart, double tDuration)
        {
            // Only a stopped title may start. Status combines the regions or reports the chief,
            // and any other value, including -1 for no regions, is refused with a COMException.
            SLTMRunTimeStatus status = this.Status;

            if (status != SLTMRunTimeStatus.SLTM_RT_STATUS_STOP)
            {
                string s = SLTMTitleRunTime.Properties.Resources.MustBeStopped;
                throw new COMException(s);
            }

            // Seconds become frames rounded away from zero. With FrameRate 25, tStart -0.03 gives
            // 0.75, its ceiling is 1, and the sign makes it -1 frame. The duration instead
            // truncates toward zero, so 0.03 s gives 0 frames.
            int tStartIntValue = (int)Math.Ceiling(Math.Abs(tStart) * FrameRate) * Math.Sign(tStart);
            _lastDuration = (int)(tDuration * FrameRate);

            bool processed;
            // The hook may handle the whole start itself. When it sets processed, the regions are
            // skipped, although _lastDuration has already been updated.
            OnStart(tStart, tDuration, out processed);
            if (processed) return;

            // запускаем регион
            try
            {
                // Every region is started with the same frame offset and duration. The first
                // region that throws ends the loop, leaving the earlier regions started, and the
                // error reaches COM as a COMException that keeps the original as its inner
                // exception.
                foreach (TitleRegionBase it in this.Items)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)it;
                    b.Start(tStartIntValue, _lastDuration);
                }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message, ex);
            }
        }
//*************************************************************************
//*************************************************************************
        public void Stop(double tStop, double tDuration)
        {
            // Stopping is allowed while the combined status is running or paused. Times convert to
            // frames with the same rounding as in Start.
            SLTMRunTimeStatus status = this.Status;

            if (status != SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN &&
                status != SLTMRunTimeStatus.SLTM_RT_STATUS_PAUSE)
            {
                string s = SLTMTitleRunTime.Properties.Resources.MustBeRunning;
                throw new COMException(s);
            }

            int tStopIntValue = (int)Math.Ceiling(Math.Abs(tStop) * FrameRate) * Math.Sign(tStop);
            _lastDuration = (int)(tDuration * FrameRate);

            bool processed;
            OnStop(tStop, tDuration, out processed);
            if (processed) return;

            // останавливаем регион
            try
            {
                // A single region is stopped directly, whatever its own status, and neither the
                // chief logic nor StopAll runs.
                if (this.Items.Count == 1)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)this.Items[0];
                    b.Stop(tStopIntValue, _lastDuration);
                    return;
                }
                else
                {
                    // Without a chief, each region stops on its own, and only regions that are
                    // running or paused receive Stop, so regions already stopped are not asked
                    // again.
                    if (!ChiefPresent)
                    {
                        // каждый в одного ...
                        foreach (TitleRegionRunTime it in this.Items)
                        {
                            SLTMRunTimeStatus st = it.Status;
                            if (st == SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN ||
                                st == SLTMRunTimeStatus.SLTM_RT_STATUS_PAUSE)
                            {
                                it.Stop(tStopIntValue, _lastDuration);
                            }
                        }
                    }
                    else
                    {
                        // ChiefElementIndex is one-based. newStop on the chief returns the frame
                        // at which it will stop, and the other regions are told to stop at that
                        // same frame.
                        TitleRegionRunTime chief = (TitleRegionRunTime)this.Items[
                            this.ChiefElementIndex - 1];
                        var regionStopTime = chief.newStop(tStopIntValue, _lastDuration);
                        StopAll(regionStopTime, _lastDuration);
                    }

                }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message, ex);
            }
        }
//*************************************************************************
//*************************************************************************
        public void Abort(double tDuration)
        {
            // Unlike Start and Stop, Abort does no status check. Each region is aborted in turn,
            // and a failure in one region is ignored so that the rest are still aborted.
            _lastDuration = (int)(tDuration * FrameRate);

            bool processed;
            OnAbort(tDuration, out processed);
            if (processed) return;

            // останавливаем регион
            TitleRegionRunTime b;

            foreach (TitleRegionBase it in this.Items)
            {
                b = (TitleRegionRunTime)it;
                try
                {
                    b.Abort(_lastDuration);
                }
                catch { }
            }
        }
//*************************************************************************
//*************************************************************************
        public SLTMRunTimeStatus Status
        {
            // No regions, or any region reporting -1, gives -1, and any region in error gives ERR
            // at once. Otherwise the statuses are merged below. A chief's status replaces the
            // merged value only after these early checks have passed, and any exception while
            // reading yields -1.
            get
            {
                bool processed;
                SLTMRunTimeStatus result = OnGetStatus(out processed);
                if (processed)
                    return result;
                result = (SLTMRunTimeStatus)(-1);
                if (this.Items.Count == 0)
                {
                    return result;
                }
                else
                {
                    try
                    {
                        result = (SLTMRunTimeStatus)(-1);
                        foreach (TitleRegionBase it in this.Items)
                        {
                            SLTMRunTimeStatus current;
                            TitleRegionRunTime b = (TitleRegionRunTime)it;
                            current = b.Status;
                            if ((int)current == -1)
                            {
                                return (SLTMRunTimeStatus)(-1);
                            }
                            else if (current == SLTMRunTimeStatus.SLTM_RT_STATUS_ERR)
                            {
                                return SLTMRunTimeStatus.SLTM_RT_STATUS_ERR;
                            }
                            else
                            {
                                // Math.Max on the raw enum values ranks the states by number.
                                // result starts at -1, so the first region's status is always
                                // taken.
                                SLTMRunTimeStatus val = (SLTMRunTimeStatus)Math.Max((int)result, (int)current);
                                // Once the merged value is 0, a later STOP leaves it at 0. Any
                                // other larger value replaces it.
                                if ((int)result == 0 && val == SLTMRunTimeStatus.SLTM_RT_STATUS_STOP)
                                {
                                    
                                }
                                else
                                {
                                    result = val;
                                }
                            }

                        }
                        if (ChiefPresent)
                        {
                            // The chief's status overrides the merge, so the other regions count
                            // only through the -1 and ERR early returns.
                            result = ((TitleRegionRunTime)this.Items[this.ChiefElementIndex - 1]).Status;
                        }
                    }
                    catch
                    {
                        result = (SLTMRunTimeStatus)(-1);
                    }
                    return result;
                }
            }
        }
//*************************************************************************
//*************************************************************************
        public string TaskFileMask
        {
            get {
                return GetTaskFilter();
            }
        }
//*************************************************************************
//*************************************************************************
        public string TaskFileName
        {
            get
            {
                return FileName;
            }
        }
//*************************************************************************
//*************************************************************************
        public void LoadTask(string fileName)
        {
            // A null name is handed to FileName as an empty string.
            if (fileName == null)
                fileName = "";

            FileName = fileName;
        }
//*************************************************************************
//*************************************************************************
        public bool Loopped
        {
            get
            {
                bool processed;
                bool result = OnGetLoopped(out processed);
                if (processed)
                    return result;


                // Each region's Loopped code sets one bit: 1 sets 2, 2 sets 4, and anything else
                // sets 1. The title loops when any region reports 1, or when every region reports
                // 2. Codes 2 and 2 give 4 and true, codes 2 and 0 give 5 and false, and no regions
                // give 0 and false.
                if (!ChiefPresent)
                {
                     int _result = 0;
                     foreach (TitleRegionBase it in this.Items)
                     {
                         TitleRegionRunTime b = (TitleRegionRunTime)it;
                         switch (b.Loopped)
                         {
                             case 1:
                                 _result |= 2;
                                 break;
                             case 2:
                                 _result |= 4;
                                 break;
                             default:
                                 _result |= 1;
                                 break;
                         }
 
                    }

                    return ((_result & 2) != 0 || _result == 4);
                } else {
                    
                    // With a chief, only its code matters, and any nonzero value counts as
                    // looping, including 2.
                    TitleRegionRunTime chief = this.Items[this.ChiefElementIndex - 1] as TitleRegionRunTime;
                    return !(chief.Loopped == 0);
                }
            }

            set
            {
                // Writes 1 or 0 to every region, the chief included, so this setter never produces
                // the code 2 that the getter checks for.
                foreach (TitleRegionBase it in this.Items)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)it;
                        b.Loopped = value ? 1 : 0;
                }
            }
                 
        }
//*************************************************************************
//*************************************************************************
        public double GetTaskInfo(string fileName, out bool loop)
        {
            // Throwing form for COM callers. It runs GetTaskInfoNew, and any nonzero hr, whether
            // returned or derived from an exception here, is raised as a COMException with that
            // code and message.
            uint hr = 0;
            string errorMsg = String.Empty;
            loop = false;

            double result = 0;
            try
            {
                result = GetTaskInfoNew(fileName, out loop, out hr, out errorMsg);
            }
            catch (ExternalException ex)
            {
                // This particular code maps to hr 1. Any other ExternalException keeps its own
                // error code.
                if (ex.ErrorCode == -2147213312)
                {
                    hr = 1;
                }
                else
                {
                    hr = (uint)ex.ErrorCode;
                }
                errorMsg = ex.Message;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with the generic failure HRESULT 0x80004005
                // (E_FAIL).
                hr = 0x80004005;
                errorMsg = ex.Message;
            }

            if (hr != 0)
            {
                throw new COMException(errorMsg, (int)hr);
            }

            return result;
        }
//*************************************************************************
//*************************************************************************

        public double GetTaskInfoNew(string fileName, out bool loop, 
            out uint hr, out string errorMsg)
        {
            // Same as GetTaskInfoEx, with the media-presence result discarded.
            EMediaPresent media;
            return GetTaskInfoEx(fileName, out loop, out hr, out errorMsg, out media);
        }

        /// <summary>
        /// Reports the task's duration in seconds and whether it loops, without throwing. Failures
        /// go into hr and errorMsg, and mediaPresent stays mpError unless the newer runtime
        /// interface supplied a value.
        /// </summary>
        public double GetTaskInfoEx(string fileName, out bool loop, out uint hr,
            out string errorMsg, out EMediaPresent mediaPresent)
        {
            hr = 0;
            errorMsg = string.Empty;
            loop = false;

            double result = 0;

            mediaPresent = EMediaPresent.mpError;

            try
            {
                bool processed;
                double tmpResult = 0;
                // When the hook handles the request, its result is returned as is. loop comes from
                // the hook, and hr stays 0.
                result = OnGetTaskInfo(fileName, out loop, out tmpResult, out processed);
                if (processed) return result;

                // A chief region for this task is queried through its own COM object. Without one,
                // CheckAndGetTaskInfo fills in every output itself.
                var region = GetChiefRegionForTask(fileName);
                if (region != null)
                {
                    int duration, durationEx, latency;
                    duration = durationEx = latency = 0;

                    try
                    {
                        // ISLTMTitleRunTime6 also reports media presence. Regions without it use
                        // the older IRunTime call, and mediaPresent remains mpError.
                        var runtime = region.TitleComObject as LogotypeLib.ISLTMTitleRunTime6;
                        if (runtime != null)
                        {
                            LogotypeLib.EMediaPresent media;
                            runtime.GetTaskInfoEx2(fileName, LogotypeLib.ETaskType.typAll,
                                out durationEx, out duration, out latency, out media);
                            mediaPresent = media;
                        }
                        else
                        {
                            region.IRunTime.GetTaskInfoEx(fileName, LogotypeLib.ETaskType.typAll,
                                out durationEx, out duration, out latency);
                        }
                    }
                    catch (ExternalException ex)
                    {
                        // The same code that GetTaskInfo maps to 1 becomes hr 1 here. Every other
                        // ExternalException becomes 0x80004005 rather than keeping its own code.
                        if (ex.ErrorCode == -2147213312)
                        {
                            hr = 1;
                        }
                        else
                        {
                            hr = 0x80004005;
                        }
                        errorMsg = ex.Message;
                    }

                    // These lines run even after a caught failure, and then the zeroed frame
                    // counts give loop false and 0 seconds. A nonzero extended duration means the
                    // task loops. Frames divided by FrameRate give seconds, so 250 frames at 25
                    // give 10.
                    loop = !(durationEx == 0);
                    result = duration / FrameRate;
                    tmpResult = latency / FrameRate;
                }
                else
                {
                    CheckAndGetTaskInfo(fileName, out loop, out hr, out errorMsg, out result);
                }
            }
            catch (Exception ex)
            {
                // Failures outside the chief query, including those from the hook or from
                // CheckAndGetTaskInfo, land here as 0x80004005, and result keeps whatever it held.
                hr = 0x80004005;
                errorMsg = ex.Message;
            }

            return result;
        }
//*************************************************************************
//*************************************************************************

        public void GetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped)
        {
            // Outputs are zeroed first, so a hook that sets processed decides every value. Frame
            // counts from the regions are divided by FrameRate to give seconds.
            currTime = restTime = allDuration = 0;
            loopped = false;
            bool processed;
            OnGetPlayInfo(out currTime, out restTime, out allDuration, out loopped, out processed);

            if (processed) return;

            // Without a chief, restTime and allDuration are the largest values among regions whose
            // loop code is not 2. currTime is overwritten on each pass and ends as the last
            // region's value.
            if (!ChiefPresent)
            {
                // каждый в одного ..
                double maxStaticCurrTime = 0, 
                    maxStaticRestTime = 0;

                loopped = false;
                int _loopped = 0;

                bool notStatic = false;

                foreach (TitleRegionBase it in this.Items)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)it;
                    int currT, remainT, durationT;
                    currT = remainT = durationT = 0;
                    int isLoopped;

                    b.GetPlayInfo(out currT, out remainT, out durationT, out isLoopped);

                    currTime = (currT / FrameRate);

                    // Regions with loop code 2 keep their remaining and total times in separate
                    // maxima, which are used only when every region has code 2. Two such regions
                    // with totals of 50 and 75 frames at 25 give allDuration 3 seconds.
                    if (isLoopped == 2)
                    {
                        maxStaticCurrTime = Math.Max(maxStaticCurrTime, (remainT / FrameRate));
                        maxStaticRestTime = Math.Max(maxStaticRestTime, (durationT / FrameRate));
                    }
                    else
                    {
                        notStatic = true;
                        restTime = Math.Max(restTime, (remainT / FrameRate));
                        allDuration = Math.Max(allDuration, (durationT / FrameRate));
                    }

                    switch (isLoopped)
                    {
                        case 1:
                            _loopped |= 2;
                            break;
                        case 2:
                            _loopped |= 4;
                            break;
                        default:
                            _loopped |= 1;
                            break;
                    }
                }

                 // Same rule as the Loopped getter: true if any region reports 1, or if every
                 // region reports 2.
                 loopped = ((_loopped & 2) != 0 || _loopped == 4);

                if (!notStatic)
                {
                    restTime = maxStaticCurrTime;
                    allDuration = maxStaticRestTime;
                }
            }
            else
            {
                // With a chief, only its play info is reported, and any nonzero loop code counts
                // as looping.
                TitleRegionRunTime chief = this.Items[this.ChiefElementIndex - 1] as TitleRegionRunTime;
                int currT, remainT, durationT;
                currT = remainT = durationT = 0;
                int isLoopped;

                chief.GetPlayInfo(out currT, out remainT, out durationT, out isLoopped);

                currTime = (currT / FrameRate);
                restTime = (remainT / FrameRate);
                allDuration = (durationT / FrameRate);

                loopped = !(isLoopped == 0);
            }
        }

        #endregion
//*************************************************************************
//*************************************************************************
//*************************************************************************
//*************************************************************************
        #region IPritaRoAlpha Members

        public int Alpha
        {
            get 
            {
                // Takes the alpha of the first region that has an alpha interface, without
                // consulting the others. If no region has one, it returns 255.
                int result = maxAlpha;
                foreach (TitleRegionBase it in this.Items)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)it;

                    if (b.ICommonAlpha != null)
                    {
                        result = b.ICommonAlpha.Alpha;
                        break;
                    }
                }

                return result;
            }
            set 
            {
                // The range is checked before any region changes, so an out-of-range value leaves
                // every region as it was. Regions without an alpha interface are skipped.
                if (value < minAlpha || value > maxAlpha)
                {
                    throw new ArgumentOutOfRangeException("Alpha", value, LocalizationManager.Inst.Format(typeof(TitleObject),
                        "InvalidRange", Environment.NewLine, "Alpha", minAlpha , maxAlpha, value));
                }
                foreach (TitleRegionBase it in this.Items)
                {
                    TitleRegionRunTime b = (TitleRegionRunTime)it;

                    if (b.ICommonAlpha != null)
                    {
                        b.ICommonAlpha.Alpha = value;
                    }
                }
            }
        }

        public void Interpolate(double tStart, double tDuration, int toAlpha)
        {
            if (toAlpha < minAlpha || toAlpha > maxAlpha)
            {
                throw new ArgumentOutOfRangeException("Alpha", toAlpha, LocalizationManager.Inst.Format(typeof(TitleObject),
                      "InvalidRange", Environment.NewLine, "Alpha", minAlpha , maxAlpha, toAlpha));
            }
            // Both times truncate toward zero to whole frames, unlike the start in Start and Stop,
            // which rounds away from zero. With FrameRate 25, 0.07 s becomes 1 frame.
            int _tstart = (int)(tStart * FrameRate);
            int _duration = (int)(tDuration * FrameRate);

            foreach (TitleRegionBase it in this.Items)
            {
                TitleRegionRunTime b = (TitleRegionRunTime)it;

                if (b.ICommonAlpha != null)
                {
                    b.ICommonAlpha.Interpolate(_tstart, _duration, toAlpha);
                }
            }
        }

        #endregion
//*************************************************************************
//*************************************************************************
//*************************************************************************
//*************************************************************************

        #region ISLTMTitleObjectProperties Members

        protected void ShowDialog(IntPtr hwnd)
        {
            // If the modeless form from Show is open, it is brought forward on its own thread and
            // no modal dialog opens.
            lock (this)
            {
                if (_form != null)
                {
                    _form.Invoke((Action)delegate()
                    {
                        _form.SuperActivate();
                    });

                    return;
                }
            }
            try
            {
                // The modal form is a new instance each time and is disposed by using. It starts
                // from the remembered position and size, and its final ones are stored after it
                // closes. Any exception is swallowed.
                using (PropertiesForm properties = new PropertiesForm(this))
                {
                    properties.FormBorderStyle = FormBorderStyle.Sizable;
                    properties.ShowInTaskbar = true;
                    if (_formLocation == Point.Empty)
                    {
                        properties.StartPosition = FormStartPosition.WindowsDefaultLocation;
                    }
                    else
                    {
                        properties.StartPosition = FormStartPosition.Manual;
                        properties.Location = _formLocation;
                    }

                    if (_formSize != Size.Empty)
                    {
                        properties.Size = _formSize;
                    }

                    IWin32Window window = NativeWindow.FromHandle(hwnd);
                    properties.ShowDialog(window);

                    _formLocation = properties.Location;
                    _formSize = properties.Size;
                }
            }
            catch { }
        }
   
        protected void Show(IntPtr hwnd)
        {
            PropertiesForm form = null;
            // The modeless form is created on the calling thread under the lock. If one already
            // exists, it is kept so it can be activated after the lock is released.
            lock (this)
            {
                if (this._form == null)
                {
                    this._form = new PropertiesForm(this);
                    this._form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    // The Closed handler saves the geometry and clears _form, which is what allows
                    // a later Show to create a new window.
                    this._form.Closed += new EventHandler(PropertiesForm_Closed);
                    this._form.ShowInTaskbar = true;
                    if (_formLocation == Point.Empty)
                    {
                        this._form.StartPosition = FormStartPosition.WindowsDefaultLocation;
                    }
                    else
                    {
                        this._form.StartPosition = FormStartPosition.Manual;
                        this._form.Location = this._formLocation;
                    }

                    if (_formSize != Size.Empty)
                    {
                        this._form.Size = this._formSize;
                    }
                    this._form.Show(NativeWindow.FromHandle(hwnd));
                }
                else
                {
                    form = this._form;
                }
            }
            // Activation runs outside the lock, because Invoke waits for the form's thread and
            // PropertiesForm_Closed takes the same lock on that thread. The
            // InvalidOperationException that Invoke raises when the form has no handle is ignored.
            if (form != null)
            {
                try
                {
                    form.Invoke((Action)delegate()
                    {
                        form.SuperActivate();
                    });
                }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Runs when the modeless form closes. Under the lock it stores the final position and
        /// size, detaches itself, disposes the form and clears _form. Errors are ignored.
        /// </summary>
        void PropertiesForm_Closed(object sender, EventArgs e)
        {
            try
            {
                lock (this)
                {
                    if (_form != null)
                    {
                        _formLocation = _form.Location;
                        _formSize = _form.Size;

                        _form.Closed -= new EventHandler(PropertiesForm_Closed);

                        _form.Dispose();
                    }

                    _form = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// This interface passes the window handle as a 32-bit int and ISLTMTitleObjectProperties2
        /// passes a 64-bit long. Both become an IntPtr for the shared implementation.
        /// </summary>
        void ISLTMTitleObjectProperties.ShowDialog(int hwnd)
        {
            this.ShowDialog(new IntPtr(hwnd));
        }

        void ISLTMTitleObjectProperties.Show(int hwnd)
        {
            this.Show(new IntPtr(hwnd));
        }

        #endregion
//*************************************************************************
//*************************************************************************

        #region ISLTMTitleObjectProperties2 Members

        void ISLTMTitleObjectProperties2.ShowDialog(long hwnd)
        {
            this.ShowDialog(new IntPtr(hwnd));
        }

        void ISLTMTitleObjectProperties2.Show(long hwnd)
        {
            this.Show(new IntPtr(hwnd));
        }

        #endregion

        /// <summary>
        /// When the chief region reports a new stop time, the other regions are told to stop at
        /// that frame with the last saved duration. Changes from other regions reach only the base
        /// handler.
        /// </summary>
        protected override void RegionStopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
        {
            base.RegionStopTimeChangedEvent(e);

            int idx = this.Items.IndexOf(e.region);
            if (idx != -1 && idx == (ChiefElementIndex - 1))
            {
                StopAll(e.NewStopTime, _lastDuration);
            }
        }

        /// <summary>
        /// Sends Stop to every region except the one at the one-based ChiefElementIndex. A failing
        /// region is skipped so that the rest still receive the call.
        /// </summary>
        private void StopAll(int stopTime, int duration)
        {
            int chiefIndex = ChiefElementIndex - 1;
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (i != chiefIndex)
                {
                    try
                    {
                        this.Items[i].IRunTime.Stop(stopTime, duration);
                    }
                    catch { }
                }
            }

        }

        protected override void RegionStatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
        {
            base.RegionStatusChangedEvent(e);

            // A chief that moves from running, or from status 0, to stopped ends the whole title:
            // every other region is aborted at once with zero duration.
            if ((e.OldStatus == LogotypeLib.SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN || (int)e.OldStatus == 0) && 
                e.NewStatus == LogotypeLib.SLTMRunTimeStatus.SLTM_RT_STATUS_STOP)
            {
                int idx = this.Items.IndexOf(e.region);
                if (idx != -1 && (idx + 1) == ChiefElementIndex)
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        if (i != idx)
                        {
                            try
                            {
                                this.Items[i].IRunTime.Abort(0);
                            }
                            catch { }
                        }
                    }
                }
            }
            else if (e.NewStatus == LogotypeLib.SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN)
            {
                int idx = this.Items.IndexOf(e.region);
                if (idx != -1 && (idx + 1) == ChiefElementIndex)
                {
                    // остальные должны остановится
                    try
                    {
                        int currT, remainT, durationT;
                        currT = remainT = durationT = 0;
                        int isLoopped;
                        e.region.IRunTime.GetPlayInfo(out currT, out remainT, out durationT, out isLoopped);
                        // Only a non-looping chief with a known duration schedules the others.
                        // They stop on the frame after its end, so current frame 10 with 90
                        // remaining gives stop frame 101. A looping chief or a zero duration
                        // leaves the other regions running.
                        if (isLoopped == 0 && durationT != 0)
                        {
                            int stopTime = currT + remainT + 1;
                            for (int i = 0; i < this.Items.Count; i++)
                            {
                                if (i != idx)
                                {
                                    try
                                    {
                                        this.Items[i].IRunTime.Stop(stopTime, _lastDuration);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        #region ISLTMTitleEnumElements Members

        int ISLTMTitleEnumElements.NumObjects
        {
            // GetName and GetElement index Items directly with zero-based positions, unlike the
            // one-based ChiefElementIndex.
            get { return this.Items.Count; }
        }

        string ISLTMTitleEnumElements.GetName(int index)
        {
            return this.Items[index].Name;
        }

        object ISLTMTitleEnumElements.GetElement(int index)
        {
            // Each call wraps the region's ScriptWrapper in a new SLTMTitleElement.
            return new SLTMTitleElement(this.Items[index].ScriptWrapper);
        }

        #endregion

        #region ISLTMTitleBackGroundNotify Members

        bool ISLTMTitleBackGroundNotify.NeedNotify()
        {
            // Errors from the base hook are swallowed and read as "no notification needed".
            try
            {
                return this.OnNeedBackGroundNotify();
            }
            catch { }
            return false;
        }

        void ISLTMTitleBackGroundNotify.OnBackGroundNotify(string info)
        {
            // Errors while handling the notification are swallowed, so none of them reach the COM
            // caller.
            try
            {
                this.OnBackGroundNotify(info);
            }
            catch { }
        }

        #endregion
    }
}
