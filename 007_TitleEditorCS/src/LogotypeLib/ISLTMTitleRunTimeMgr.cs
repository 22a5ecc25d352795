/*
 * The title runtime manager's interfaces, called by the playout host: load a project and connect
 * it to an output board or title target, enumerate its title objects, logging, warnings, software
 * ID check, script trace, audio and primary language.
 */
using System;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	public interface ISLTMTitleRunTimeMgr
	{
		void Init(string fileName, int boardIndex);
		void Uninit();
		int NumObjects { get; }
		string GetName(int index);
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetRunTimeInterface(int index);
	}

	public interface ISLTMTitleRunTimeMgr2
	{
		void Init(string fileName, int boardIndex, ref Guid targetGuid);
	}

	public interface ISLTMTitleRunTimeMgr3
	{
		void Init(string fileName, [MarshalAs(UnmanagedType.IUnknown)] object titleTarget);
	}

	public interface ISLTMTitleRunTimeMgr4
	{
		void Init2(string fileName, [MarshalAs(UnmanagedType.IUnknown)] object titleTarget, int zOrderBase);
		void Init(string fileName, int boardIndex, ref Guid targetGuid, int zOrderBase);
	}

	public interface ISLTMWarnings
	{
		void SuppressWarningBoxes(bool suppress, bool ignoreWarning);
	}

	public interface ISLTMTitleSecurity
	{
		void SetSoftwareID(int nSoftID);
		bool CheckSoftwareID(int nSoftID);
		bool CheckSoftwareID(int nSoftID, int boardIndex, ref Guid targetGuid);
		bool CheckSoftwareID(int nSoftID, [MarshalAs(UnmanagedType.IUnknown)] object titleTarget);
	}

	public interface ISLTMTitleScriptDebug
	{
		bool EnableScriptTrace { get; set; }
	}

	public interface ISLTMTitleAudio
	{
		double Volume { get; set; }
		bool Mute { get; set; }
	}

	public interface ISLTMTitlePrimaryInit
	{
		void PrimaryInit(int lcid, string guardEventName);
	}
}
