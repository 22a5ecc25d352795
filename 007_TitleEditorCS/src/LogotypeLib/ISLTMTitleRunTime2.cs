/*
 * The interfaces of one title element that PritaRo and the runtime call besides ISLTMTitleDesign:
 * playing (times in frames of the target), tasks, alpha, chief element, logging, and the callbacks
 * the element calls on its region. Task types and media states of the task queries.
 */
using System;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	public enum ETaskType
	{
		typAll,
		typTask,
		typMedia
	}

	public enum EMediaPresent
	{
		mpError = -1,
		mpNone,
		mpPresent
	}

	public interface ISLTMTitleRunTime2
	{
		void Init([MarshalAs(UnmanagedType.IUnknown)] object target, [MarshalAs(UnmanagedType.IUnknown)] object resHolder, int zOrder, int frameRate);
		void Uninit();
		string TaskName { get; }
		void LoadTask(string task);
		string GetFileMask();
		void GetTaskInfo(string task, out int loop, out int duration);
		void GetTaskInfoEx(string task, ETaskType taskType, out int durationEx, out int duration, out int latency);
		SLTMRunTimeStatus Status { get; }
		void Start(int atShot, int tDuration);
		void Stop(int atShot, int tDuration);
		void Abort(int tDuration);
		/// <summary>0 plays once, 1 loops, 2 is static (stays until stopped).</summary>
		int Loopped { get; set; }
		void GetPlayInfo(out int currTime, out int restTime, out int allDuration, out int loopped);
		/// <summary>Plays the element in the editor's preview from now on, and stops that play.</summary>
		void StartPreview();
		void StopPreview();
	}

	public interface ISLTMTitleRunTime6
	{
		void GetTaskInfoEx2(string task, ETaskType taskType, out int durationEx, out int duration, out int latency, out EMediaPresent media);
	}

	public interface IPritaRoAlpha
	{
		int Alpha { get; set; }
		void Interpolate(double tStart, double tDuration, int toAlpha);
	}

	public interface ISLTMTitleChiefElement
	{
		int IsChief { get; set; }
		/// <summary>Stops the chief element; returns the frame at which it really stops.</summary>
		int Stop(int atShot, int tDuration);
	}

	public interface ISLTMTitleLog
	{
		void SetLogObject([MarshalAs(UnmanagedType.IUnknown)] object iUnknown);
	}

	public interface ISLTMTitleCallback
	{
		void OnPropertyValueChanged(int index);
		void OnPropertyInfoChanged(int index);
	}

	public interface ISLTMTitleCallbackStatus
	{
		void OnStatusChanged(SLTMRunTimeStatus oldStatus, SLTMRunTimeStatus newStatus);
		void OnStopTimeChanged(int newStopTime);
	}
}
