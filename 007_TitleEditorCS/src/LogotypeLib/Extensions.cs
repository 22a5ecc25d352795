/*
 * Object-level interfaces of the title runtime (one title object = a group of elements), in
 * seconds rather than the elements' frames: play control, task, alpha, property window, element
 * enumeration and background notification; the elements as the host sees them (ISLTMTitleElement).
 */
using System;
using System.Runtime.InteropServices;


namespace LogotypeLib.Extensions
{
	public interface ISLTMTitleRunTime
	{
		/// <summary>
		/// Start, Stop and Abort take times in seconds as doubles, unlike
		/// LogotypeLib.ISLTMTitleRunTime2, which counts int frames.
		/// </summary>
		void Start(double tStart, double tDuration);
		void Stop(double tStop, double tDuration);
		void Abort(double tDuration);
		SLTMRunTimeStatus Status { get; }
		string TaskFileMask { get; }
		string TaskFileName { get; }
		void LoadTask(string fileName);
	}

	/// <summary>
	/// Loopped is a bool here, while LogotypeLib.ISLTMTitleRunTime2 has an int Loopped with three
	/// values. These are separate types, not interchangeable.
	/// </summary>
	public interface ISLTMTitleRunTime2
	{
		bool Loopped { get; set; }
		double GetTaskInfo(string fileName, out bool loop);
	}

	/// <summary>
	/// GetTaskInfoNew and GetTaskInfoEx extend GetTaskInfo step by step: first hr and errorMsg,
	/// then mediaPresent.
	/// </summary>
	public interface ISLTMTitleRunTime3
	{
		double GetTaskInfoNew(string fileName, out bool loop, out uint hr, out string errorMsg);
	}

	public interface ISLTMTitleRunTime4
	{
		void GetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped);
		double GetTaskInfoEx(string fileName, out bool loop, out uint hr, out string errorMsg, out EMediaPresent mediaPresent);
	}

	/// <summary>
	/// This type has the same members as LogotypeLib.IPritaRoAlpha but is a distinct type, so a C#
	/// cast from one to the other fails.
	/// </summary>
	public interface IPritaRoAlpha
	{
		int Alpha { get; set; }
		void Interpolate(double tStart, double tDuration, int toAlpha);
	}

	public interface ISLTMTitleObjectProperties
	{
		void ShowDialog(int hwnd);
		void Show(int hwnd);
	}

	public interface ISLTMTitleObjectProperties2
	{
		/// <summary>
		/// These calls carry the window handle as long, where ISLTMTitleObjectProperties uses int,
		/// which cannot hold every 64-bit handle.
		/// </summary>
		void ShowDialog(long hwnd);
		void Show(long hwnd);
	}

	public interface ISLTMTitleEnumElements
	{
		int NumObjects { get; }
		string GetName(int index);
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetElement(int index);
	}

	public interface ISLTMTitleBackGroundNotify
	{
		bool NeedNotify();
		void OnBackGroundNotify(string info);
	}

	/// <summary>
	/// The caller passes this struct by ref to ISLTMTitleElement2.GetPlayInfo, which fills it in.
	/// The same holds for TaskInfo with GetTaskInfo.
	/// </summary>
	public struct PlayInfo
	{
		public double restTimeAll;
		public double restTime;
		public double duration;
		public double globalTime;
		public bool loopped;
	}

	public struct TaskInfo
	{
		public double firstStop;
		public double duration;
		public bool loopped;
	}

	public interface ISLTMTitleElement
	{
		string Name { get; }
		object this[string name] { get; set; }
		SLTMRunTimeStatus Status { get; }
		void Start(double tStart, double tFadeDuration);
		double Stop(double tStop, double tFadeDuration);
		void Abort(double tFadeDuration);
		void LoadTask(string task, ETaskType taskType);
		string GetTask();
		string GetTaskMask();
	}

	/// <summary>
	/// This interface does not inherit from ISLTMTitleElement. It repeats those members, but
	/// LoadTask returns int here, and it adds GlobalTime, AddTask, ChangeTask, waitStopped and the
	/// struct queries.
	/// </summary>
	public interface ISLTMTitleElement2
	{
		string Name { get; }
		object this[string name] { get; set; }
		SLTMRunTimeStatus Status { get; }
		double GlobalTime { get; }
		void Start(double tStart, double tFadeDuration);
		double Stop(double tStop, double tFadeDuration);
		void Abort(double tFadeDuration);
		int AddTask(string task, ETaskType taskType);
		int ChangeTask(string task, ETaskType taskType);
		int LoadTask(string task, ETaskType taskType);
		string GetTask();
		string GetTaskMask();
		bool waitStopped();
		void GetPlayInfo(ref PlayInfo info);
		void GetTaskInfo(string task, ETaskType taskType, ref TaskInfo info);
	}
}
