/*
 * Exposes a title element to COM callers by forwarding every member to a TitleElementWrapper that
 * it holds from construction, so the wrapper does the real work and raises the documented
 * exceptions. It serves two interfaces: ISLTMTitleElement gets a LoadTask that returns nothing,
 * and ISLTMTitleElement2 gets one that returns the wrapper's result. The play and task info calls
 * are the only members that do more than forward: they copy fields from the wrapper's own argument
 * types into the caller's structures.
 */
using System;
using System.Runtime.InteropServices;

using PritaRo;
using PritaRo.Scripting;
using LogotypeLib;
using LogotypeLib.Extensions;

namespace SLTMTitleRunTime
{
    [Guid("FAD3E458-C264-4562-8662-6F7D87BE97F9")]
    public class SLTMTitleElement : ISLTMTitleElement2, ISLTMTitleElement
    {
        /// <summary>
        /// Set once by the internal constructor and never reassigned, so every call on this element
        /// reaches the same wrapper; it is not checked for null.
        /// </summary>
        private TitleElementWrapper _outer;

        internal SLTMTitleElement(TitleElementWrapper outer)
        {
            _outer = outer;
        }

        #region ISLTMTitleElement2 Members

        public void Abort(double tFadeDuration)
        {
            _outer.Abort(tFadeDuration);
        }

        public int AddTask(string task, ETaskType taskType)
        {
            return _outer.AddTask(task, taskType);
        }

        public int ChangeTask(string task, ETaskType taskType)
        {
            return _outer.ChangeTask(task, taskType);
        }

        public double GlobalTime
        {
            get { return _outer.GlobalTime; }
        }

        public string GetTaskMask()
        {
            return _outer.GetTaskMask();
        }

        public string GetTask()
        {
            return _outer.GetTask();
        }

        /// <summary>
        /// Makes the same wrapper call as the public LoadTask, but drops the returned int because
        /// this interface's signature is void.
        /// </summary>
        void ISLTMTitleElement.LoadTask(string task, ETaskType taskType)
        {
            _outer.LoadTask(task, taskType);
        }

        public int LoadTask(string task, ETaskType taskType)
        {
            return _outer.LoadTask(task, taskType);
        }

        public string Name
        {
            //!\throw System.ObjectDisposedException
            get { return _outer.Name; }
        }

        public object this[string name]
        {
            //!\throw System.ObjectDisposedException online
            //!\throw System.InvalidOperationException online

            //!\throw System.ObjectDisposedException offline
            //!\throw System.InvalidOperationException offline
            get { return _outer[name]; }

            //!\throw System.ObjectDisposedException online
            //!\throw System.InvalidOperationException online

            //!\throw System.ObjectDisposedException offline
            //!\throw System.InvalidOperationException offline
            set { _outer[name] = value; }
        }

        public void Start(double tStart, double tFadeDuration)
        {
            _outer.Start(tStart, tFadeDuration);
        }

        public SLTMRunTimeStatus Status
        {
            //!\throw System.ObjectDisposedException
            get { return _outer.Status; }
        }

        public double Stop(double tStop, double tFadeDuration)
        {
            return _outer.Stop(tStop, tFadeDuration);
        }

        public bool waitStopped()
        {
            return _outer.waitStopped();
        }

        /// <summary>
        /// Fills a fresh PlayInfoArgs from the wrapper, then copies its five fields one by one into
        /// the caller's PlayInfo; any other fields of info keep what the caller passed in.
        /// </summary>
        public void GetPlayInfo(ref PlayInfo info)
        {
            PlayInfoArgs infoI = new PlayInfoArgs();
            _outer.GetPlayInfo(ref infoI);
            info.restTimeAll = infoI.restTimeAll;
            info.restTime = infoI.restTime;
            info.duration = infoI.duration;
            info.globalTime = infoI.globalTime;
            info.loopped = infoI.loopped;
        }

        /// <summary>
        /// Follows the GetPlayInfo pattern with three fields: firstStop, duration and loopped are
        /// copied from TaskInfoArgs, while the task name and type go to the wrapper unchanged.
        /// </summary>
        public void GetTaskInfo(string task, ETaskType taskType, ref TaskInfo info)
        {
            TaskInfoArgs infoArgs = new TaskInfoArgs();
            _outer.GetTaskInfo(task, taskType, ref infoArgs);
            info.firstStop = infoArgs.firstStop;
            info.duration = infoArgs.duration;
            info.loopped = infoArgs.loopped;
        }
        #endregion
    }
}
