using System;
using System.Runtime.InteropServices;
using ExtendedInterface.Localization;
using LogotypeLib;
using SLTitleHelperLib;
using SLTOOLKITLib;

namespace PritaRo
{
    /// <summary>
    /// Connection to the output, and the script hooks of a title object: a script may take over play control (processed = true).
    /// No script engine runs in this model yet, so every hook leaves the call to the regions.
    /// </summary>
    public abstract partial class TitleObjectBase
    {
        /// <summary>
        /// Connects the regions to the output. The title target's size must be the object's.
        /// initCompletedEventName names the event a script signals when its own init is done (the scripting issue).
        /// </summary>
        public virtual void SetTitlingEngine(object iTitleServerTarget, ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder, string initCompletedEventName)
        {
            CTargetParams param = iTitleTarget.GetTargetParams();
            if (param.m_DX != DX || param.m_DY != DY)
                throw new ExternalException(LocalizationManager.Inst.Format(typeof(TitleProjectBase), "InvalidTargetParam",
                    Environment.NewLine, DX, DY, param.m_DX, param.m_DY));
            InitRegions(iTitleServerTarget, iResourceHolder);
        }

        /// <summary>Writes regions of no title object (e.g. a selection for the clipboard).</summary>
        public static void Serialize(System.Xml.XmlWriter xmlWr, TitleRegionsCollection regions)
        {
            Serialize(xmlWr, regions, null, 0, false);
        }

        public virtual void DisposeTitlingEngine(bool disposing)
        {
            UninitRegions(disposing);
        }

        protected virtual void OnStart(double tStart, double tDuration, out bool processed)
        {
            processed = false;
        }

        protected virtual void OnStop(double tStop, double tDuration, out bool processed)
        {
            processed = false;
        }

        protected virtual void OnAbort(double tDuration, out bool processed)
        {
            processed = false;
        }

        protected virtual SLTMRunTimeStatus OnGetStatus(out bool processed)
        {
            processed = false;
            return SLTMRunTimeStatus.eNone;
        }

        protected virtual bool OnGetLoopped(out bool processed)
        {
            processed = false;
            return false;
        }

        protected virtual double OnGetTaskInfo(string fileName, out bool loop, out double firstStop, out bool processed)
        {
            loop = false;
            firstStop = 0;
            processed = false;
            return 0;
        }

        protected virtual void OnGetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped, out bool processed)
        {
            currTime = restTime = allDuration = 0;
            loopped = false;
            processed = false;
        }

        protected virtual bool OnNeedBackGroundNotify()
        {
            return false;
        }

        protected virtual void OnBackGroundNotify(string info)
        {
        }
    }
}
