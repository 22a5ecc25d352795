using System;
using System.Threading;
using LogotypeLib;
using PritaRo.TitleProperties;

namespace PritaRo.Scripting
{
    /// <summary>Play information of an element, in seconds.</summary>
    public struct PlayInfoArgs
    {
        public double restTimeAll;
        public double restTime;
        public double duration;
        public double globalTime;
        public bool loopped;
    }

    /// <summary>Task information of an element, in seconds.</summary>
    public struct TaskInfoArgs
    {
        public double firstStop;
        public double duration;
        public bool loopped;
    }

    /// <summary>
    /// One title element (region) as scripts and the host's element enumeration see it: play control in
    /// seconds, its task, and its properties by name.
    /// </summary>
    public class TitleElementWrapper
    {
        private readonly TitleRegionBase _region;

        public TitleElementWrapper(TitleRegionBase region)
        {
            _region = region;
        }

        private ISLTMTitleRunTime2 RunTime
        {
            get
            {
                if (_region.IRunTime == null)
                    throw new ObjectDisposedException(_region.GetType().Name);
                return _region.IRunTime;
            }
        }

        private int Frames(double seconds)
        {
            return (int)Math.Round(seconds * _region.FrameRate);
        }

        private double Seconds(int frames)
        {
            return frames / _region.FrameRate;
        }

        public string Name
        {
            get { return _region.Name; }
        }

        public SLTMRunTimeStatus Status
        {
            get { return RunTime.Status; }
        }

        /// <summary>The time the element has played, in seconds.</summary>
        public double GlobalTime
        {
            get
            {
                PlayInfoArgs info = new PlayInfoArgs();
                GetPlayInfo(ref info);
                return info.globalTime;
            }
        }

        public void Start(double tStart, double tFadeDuration)
        {
            RunTime.Start(Frames(tStart), Frames(tFadeDuration));
        }

        /// <summary>Stops the element; returns when (in seconds) it really stops.</summary>
        public double Stop(double tStop, double tFadeDuration)
        {
            ISLTMTitleChiefElement chief = _region.TitleComObject as ISLTMTitleChiefElement;
            if (chief != null)
                return Seconds(chief.Stop(Frames(tStop), Frames(tFadeDuration)));
            RunTime.Stop(Frames(tStop), Frames(tFadeDuration));
            return tStop;
        }

        public void Abort(double tFadeDuration)
        {
            RunTime.Abort(Frames(tFadeDuration));
        }

        /// <summary>Waits until the element has stopped.</summary>
        public bool waitStopped()
        {
            while (Status > SLTMRunTimeStatus.eStopped)
                Thread.Sleep(10);
            return true;
        }

        /// <summary>Loads the task; the element holds one task, so adding or changing one loads it too.</summary>
        public int LoadTask(string task, ETaskType taskType)
        {
            RunTime.LoadTask(task);
            return 0;
        }

        public int AddTask(string task, ETaskType taskType)
        {
            return LoadTask(task, taskType);
        }

        public int ChangeTask(string task, ETaskType taskType)
        {
            return LoadTask(task, taskType);
        }

        public string GetTask()
        {
            return RunTime.TaskName;
        }

        public string GetTaskMask()
        {
            return RunTime.GetFileMask();
        }

        /// <summary>The value of the element's property by name; InvalidOperationException for an unknown name.</summary>
        public object this[string name]
        {
            get { return Spec(name).Value; }
            set { Spec(name).Value = value; }
        }

        private TitlePropertySpec Spec(string name)
        {
            int index = _region.PropertyBag.Properties.IndexOf(name);
            if (index < 0)
                throw new InvalidOperationException(String.Format("{0}: no property {1}", Name, name));
            return (TitlePropertySpec)_region.PropertyBag.Properties[index];
        }

        public void GetPlayInfo(ref PlayInfoArgs info)
        {
            int currTime, restTime, allDuration, loopped;
            RunTime.GetPlayInfo(out currTime, out restTime, out allDuration, out loopped);
            info.globalTime = Seconds(currTime);
            info.restTime = info.restTimeAll = Seconds(restTime);
            info.duration = Seconds(allDuration);
            info.loopped = loopped != 0;
        }

        public void GetTaskInfo(string task, ETaskType taskType, ref TaskInfoArgs info)
        {
            int durationEx, duration, latency;
            RunTime.GetTaskInfoEx(task, taskType, out durationEx, out duration, out latency);
            info.firstStop = Seconds(latency);
            info.duration = Seconds(duration);
            info.loopped = durationEx != 0;
        }
    }
}
