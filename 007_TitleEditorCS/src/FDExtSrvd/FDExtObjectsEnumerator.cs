/*
 * Enumerates the device objects reported by a COM manager and groups them for the UI. A manager
 * created lazily on first use supplies a board count, an object count and a native info record per
 * index. Each record is wrapped in FDObjectInfo, and looking up its full name also runs a licence
 * query that throws a COMException when it fails. The Fill methods build flat, per-board or
 * per-board-type lists for one object kind, and two cached properties turn a COM failure into a
 * message box and an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FDExtSrvdLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FDExtSrvd
{
	public static class FDExtObjectsEnumerator
	{
		#region FDExtMgr
		/// <summary>
		/// Shared by every static member; it is created on first use by the FDExtMgr property and
		/// never released here.
		/// </summary>
		private static FDExtSrvdLib.FDExtMgr _FDExtMgr;
		/// <summary>
		/// Obtained by casting the manager, which queries the COM object. With PreserveSig a zero
		/// returned by Id arrives as a plain value instead of being turned into an exception.
		/// </summary>
		[Guid("90B40397-8389-44ef-9FBA-46493850D58A")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IFDExtD
		{
			[PreserveSig]
			int Id(uint id);
			[PreserveSig]
			int Method2(uint id, [MarshalAs(UnmanagedType.Interface)] object obj);
			[PreserveSig]
			void Method3(uint id, [MarshalAs(UnmanagedType.Interface)] object obj);
		}
		[Guid("5256F5AC-39F4-4571-909E-F7374B6880CA")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IFDExtD1
		{
			void Method1(uint EntryIndex, out uint id, out uint total, out uint free);
			void GetIDCnts(uint id, out uint total, out uint free);
		}
		public static FDExtSrvdLib.FDExtMgr FDExtMgr
		{
			get
			{
				// If creation throws, the field stays null and the next access tries again.
				if (_FDExtMgr == null)
					_FDExtMgr = (FDExtSrvdLib.FDExtMgr)ComRegistry.ClassRegistry.CreateInstance(new Guid("2934125D-8DB2-483F-BCFC-0FEE30F2E533"));
				return _FDExtMgr;
			}
		}
		#endregion

		/// <summary>
		/// Class represents Forward Device objects.
		/// </summary>
		[Serializable]
		public class FDObjectInfo
		{
			private const string emptyName = "None";
			/// <summary>
			/// GetVideoTask fills {0} with BoardType, {1} with IndexByBoardType and {2} with
			/// ValidIndex; the other lines are fixed.
			/// </summary>
			private const string VieoTaskTemplate = "BoardType = {0}\r\nBoardNumber = {1}\r\nIsOutput = 1\r\nInputLine = {2}\r\nAudioLine = 1";

			/// <summary>
			/// The parameterless constructor keeps "None" here; FillCaptureDevices uses such an
			/// instance as its first, empty choice.
			/// </summary>
			public string FullName { get; private set; } = emptyName;

			/// <summary>
			/// Left out of both binary and XML serialization, so a deserialized instance holds a
			/// default record here, while GetFullDeviceName(FDObjectInfo) reads this field.
			/// </summary>
			[NonSerialized]
			[System.Xml.Serialization.XmlIgnore]
			public FDExtSrvdLib.CFDObjectInfo NativeInfo;

			public FDObjectInfo()
			{
			}
			/// <summary>
			/// Copies every native field and decodes the ushort arrays up to their first NUL; Valid
			/// is true only for a positive m_Valid. Both indices default to -1 and only
			/// FillFDDevices passes real values, so objects from the other Fill methods give -1 in
			/// GetVideoTask.
			/// </summary>
			internal FDObjectInfo(ref FDExtSrvdLib.CFDObjectInfo pInfo, string fullDeviceName, int indexByBoardType = -1, int validIndex = -1)
			{
				BoardIndex = pInfo.m_BoardIndex;
				BoardName = FDExtObjectsEnumerator.StringFromUShortArray(pInfo.m_BoardName);
				BoardType = FDExtObjectsEnumerator.StringFromUShortArray(pInfo.m_BoardType);
				FDObjFriendlyName = FDExtObjectsEnumerator.StringFromUShortArray(pInfo.m_FDObjFriendlyName);
				FDObjName = FDExtObjectsEnumerator.StringFromUShortArray(pInfo.m_FDObjName);
				FDObjRegName = FDExtObjectsEnumerator.StringFromUShortArray(pInfo.m_FDObjRegName);
				FDObjType = pInfo.m_FDObjType;
				IndexInBoard = pInfo.m_IndexInBoard;
				ObjTypeChannel = pInfo.m_ObjTypeChannel;
				SoundChannels = pInfo.m_SoundChannels;
				Valid = pInfo.m_Valid > 0;
				FullName = fullDeviceName;
				ValidIndex = validIndex;
				IndexByBoardType = indexByBoardType;
				NativeInfo = pInfo;
			}


			#region Native members
			public int BoardIndex { get; }
			public string BoardName { get; }
			public string BoardType { get; }
			public string FDObjFriendlyName { get; }
			public string FDObjName { get; }
			public string FDObjRegName { get; }
			public CFDObjType FDObjType { get; }
			public int IndexInBoard { get; }
			public int ObjTypeChannel { get; }
			public int SoundChannels { get; }
			public bool Valid { get; }
			/// <summary>
			/// Index of valid object of same type and board type.
			/// </summary>
			public int ValidIndex { get; }
			/// <summary>
			/// Enumeration number.
			/// </summary>
			public int IndexByBoardType { get; }
			#endregion

			public string FreandlyName
			{
				get
				{
					// Invalid objects, including the empty placeholder, show as "None".
					if (Valid)
						return BoardName + " " + FDObjFriendlyName;
					return emptyName;
				}
			}

			public override string ToString()
			{
				return FreandlyName;
			}

			/// <summary>
			/// Создает текст задачи воспроизведения/записи для данного устройства.
			/// </summary>
			/// <returns></returns>
			public string GetVideoTask()
			{
				// Example: a board type X with IndexByBoardType 2 and ValidIndex 0 gives
				// "BoardType = X", "BoardNumber = 2", "IsOutput = 1", "InputLine = 0" and
				// "AudioLine = 1" on separate CRLF lines.
				return string.Format(VieoTaskTemplate, BoardType, IndexByBoardType, ValidIndex);
			}


		}
		/// <summary>
		/// A board is identified by its type string together with its board index; both holder
		/// classes expose public fields that the Fill methods fill in.
		/// </summary>
		public class CFDBoard
		{
			public string _boardType;
			public int _boardIndex;
			public List<FDObjectInfo> _devices = new List<FDObjectInfo>();
		}
		public class CFDBoardType
		{
			public string _boardType;
			public List<CFDBoard> _boards = new List<CFDBoard>();
		}

		/// <summary>
		/// Convert ushort array to string.
		/// </summary>
		/// <param name="chars"></param>
		/// <returns></returns>
		public static string StringFromUShortArray(ushort[] chars)
		{
			// The scan stops at the first NUL, so {0x41, 0x42, 0, 0x43} gives "AB"; without any
			// NUL the whole array is used, and a null array throws on chars.Length.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < chars.Length; i++)
			{
				char c = (char)chars[i];
				if (c == '\0')
					break;
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns an empty list when the manager reports no boards. Otherwise it makes two passes
		/// over all objects: the first builds the type and board skeleton and the second attaches
		/// devices to it.
		/// </summary>
		public static List<CFDBoardType> FillFDDevicesByBoardTypes(CFDObjType objType)
		{
			List<CFDBoardType> boardTypeList = new List<CFDBoardType>();
			int fdCount = 0;
			int boardsCount = FDExtMgr.BoardsCount;
			if (boardsCount > 0)
			{
				fdCount = FDExtMgr.FDObjectsCount;
				for (int i = 0; i < fdCount; i++)
				{
					var pinfo = FDExtMgr.FDObjectInfoByIndex[i];
					FDObjectInfo info = new FDObjectInfo(ref pinfo, GetFullDeviceName(ref pinfo));
					// Board objects are taken here whether or not they are valid, and types are
					// grouped by exact string match, so every board object gets its own entry in
					// its type's list.
					if (info.FDObjType == CFDObjType.FDObjType_Board)
					{
						CFDBoardType boardType = null;
						for (int n = 0; n < boardTypeList.Count; n++)
						{
							if (boardTypeList[n]._boardType == info.BoardType)
							{
								boardType = boardTypeList[n];
								break;
							}
						}
						if (boardType == null)
						{
							boardType = new CFDBoardType();
							boardTypeList.Add(boardType);
							boardType._boardType = info.BoardType;
						}
						CFDBoard board = new CFDBoard();
						board._boardType = info.BoardType;
						board._boardIndex = info.BoardIndex;
						boardType._boards.Add(board);
					}
				}
				// Every object in both passes goes through GetFullDeviceName, so a failed licence
				// query throws out of this method uncaught.
				for (int i = 0; i < fdCount; i++)
				{
					var pinfo = FDExtMgr.FDObjectInfoByIndex[i];
					FDObjectInfo info = new FDObjectInfo(ref pinfo, GetFullDeviceName(ref pinfo));
					if (info.Valid && info.FDObjType == objType)
					{
						CFDBoard board = null;
						for (int n = 0; board == null && n < boardTypeList.Count; n++)
						{
							if (boardTypeList[n]._boardType == info.BoardType)
							{
								for (int b = 0; b < boardTypeList[n]._boards.Count; b++)
								{
									var curboard = boardTypeList[n]._boards[b];
									if (curboard._boardIndex == info.BoardIndex)
									{
										board = curboard;
										break;
									}
								}
							}
						}
						// A valid device of the requested type with no board of the same type and
						// index is dropped, and boards that receive no devices stay in the result.
						if (board != null)
							if (info.FDObjType == objType)
								board._devices.Add(info);
					}
				}

			}
			return boardTypeList;
		}
		public static List<CFDBoard> FillFDDevicesByBoard(CFDObjType objType)
		{
			// Single pass: a board entry is created only when its first matching device appears,
			// keyed on both index and type, so the list follows the order of first appearance and
			// holds no empty boards.
			List<CFDBoard> boardList = new List<CFDBoard>();
			int fdCount = 0;
			int boardsCount = FDExtMgr.BoardsCount;
			if (boardsCount > 0)
			{
				fdCount = FDExtMgr.FDObjectsCount;
				for (int i = 0; i < fdCount; i++)
				{
					var pinfo = FDExtMgr.FDObjectInfoByIndex[i];
					FDObjectInfo info = new FDObjectInfo(ref pinfo, GetFullDeviceName(ref pinfo));
					if (info.Valid && info.FDObjType == objType)
					{
						CFDBoard foundBoard = null;
						for (int n = 0; n < boardList.Count; n++)
						{
							if (boardList[n]._boardIndex == info.BoardIndex && boardList[n]._boardType == info.BoardType)
							{
								foundBoard = boardList[n];
								break;
							}
						}
						if (foundBoard == null)
						{
							foundBoard = new CFDBoard();
							foundBoard._boardIndex = info.BoardIndex;
							foundBoard._boardType = info.BoardType;
							boardList.Add(foundBoard);
						}
						if (foundBoard != null)
							foundBoard._devices.Add(info);

					}
				}
			}
			return boardList;
		}

		static FDObjectInfo[] fdTitleTargetDevices;
		/// <summary>
		/// Returns list of all TitleTarget Forward Devices.
		/// If can't evaluate Forward Devices displayes message box and returns empty array.
		/// </summary>
		public static FDObjectInfo[] FDTitleTargetDevices
		{
			get
			{
				// Computed once: later reads return the cached array even if devices change. On a
				// COMException, including a failed licence query, the user sees a message box and
				// an empty array is cached, so it is not retried.
				if (fdTitleTargetDevices == null)
				{
					try
					{
						fdTitleTargetDevices = FillFDDevices(CFDObjType.FDObjType_TitleTarget).ToArray();
					}
					catch (COMException ex)
					{
						MessageBox.Show("Can't evaluate Forward Devices.\r\nError:" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						fdTitleTargetDevices = new FDObjectInfo[0];
					}
				}
				return fdTitleTargetDevices;
			}
		}
		public static List<FDObjectInfo> FillFDDevices(CFDObjType objType)
		{
			bool atomic =objType == CFDObjType.FDObjType_TitleTarget|| objType == CFDObjType.FDObjType_VideoOut;
			List<FDObjectInfo> deviceList = new List<FDObjectInfo>();
			int boardsCount = FDExtMgr.BoardsCount;
			string prevBoardType = string.Empty;
			int prevBoardIndex = -1;
			int boardTypeIndex = 0;
			int boardIndex = 0;
			if (boardsCount > 0)
			{
				int fdCount = FDExtMgr.FDObjectsCount;
				for (int i = 0; i < fdCount; i++)
				{
					var idObject = FDExtMgr.FDObjectInfoByIndex[i];
					// Only valid objects of the requested kind reach the name lookup and licence
					// query here.
					if (idObject.m_Valid != 0 && idObject.m_FDObjType == objType)
					{
						string strBoardType = FDExtObjectsEnumerator.StringFromUShortArray(idObject.m_BoardType);
						// Counters change only when the board index differs from the previous
						// matching object. Example: two devices on X board 0, one on X board 1 and
						// one on Y board 2 get (IndexByBoardType, ValidIndex) of (1,0), (1,1),
						// (2,0) and (1,0).
						if (prevBoardIndex != idObject.m_BoardIndex)
						{
							boardIndex = 0;
							if (prevBoardType != strBoardType)
								boardTypeIndex = 0;
							boardTypeIndex++;
							prevBoardType = strBoardType;
							prevBoardIndex = idObject.m_BoardIndex;
						}
						// The post-increment hands the current in-board position to this device
						// and advances the counter for the next one on the same board.
						FDObjectInfo info = new FDObjectInfo(ref idObject, GetFullDeviceName(ref idObject), boardTypeIndex, boardIndex++);
						deviceList.Add(info);
					}
				}
			}
			return deviceList;
		}

		static FDObjectInfo[] fdCaptureDevices;
		/// <summary>
		/// Returns list of all capture Forward Devices.
		/// If can't evaluate Forward Devices displayes message box and returns empty array.
		/// </summary>
		public static FDObjectInfo[] FDCaptureDevices
		{
			get
			{
				if (fdCaptureDevices == null)
				{
					try
					{
						fdCaptureDevices = FillCaptureDevices().ToArray();
					}
					catch (COMException ex)
					{
						MessageBox.Show("Can't evaluate Forward Devices.\r\nError:" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						fdCaptureDevices = new FDObjectInfo[0];
					}
				}
				return fdCaptureDevices;
			}
		}
		public static List<FDObjectInfo> FillCaptureDevices()
		{
			List<FDObjectInfo> outList = new List<FDObjectInfo>();
			// The placeholder stays first even when no boards are found, so the result always has
			// at least one entry.
			outList.Add(new FDObjectInfo());

			int boardsCount = FDExtMgr.BoardsCount;
			if (boardsCount > 0)
			{
				int fdCount = FDExtMgr.FDObjectsCount;
				for (int i = 0; i < fdCount; i++)
				{
					var objectInfo = FDExtMgr.FDObjectInfoByIndex[i];
					// The name lookup and licence query run for every object, including invalid
					// and non-capture ones, before the filter below.
					FDObjectInfo info = new FDObjectInfo(ref objectInfo, GetFullDeviceName(ref objectInfo));
					if (info.Valid)
					{
						if (info.FDObjType == CFDObjType.FDObjType_VideoSrc
							|| info.FDObjType == CFDObjType.FDObjType_VideoMixSrc)
							outList.Add(info);
					}
				}
			}
			return outList;
		}

		public static string GetFullDeviceName(FDObjectInfo info)
		{
			string fullName;
			// Uses the stored NativeInfo and performs no licence query.
			FDExtMgr.GetObjectFullName(ref info.NativeInfo, out fullName);
			return fullName;
		}
		const uint id = 0x00003142;
		public static string GetFullDeviceName(ref CFDObjectInfo pInfo)
		{
			string fullName;
			FDExtMgr.GetObjectFullName(ref pInfo, out fullName);
			IFDExtD fdExtD = (IFDExtD)FDExtMgr;
			// The manager is cast to IFDExtD and asked about the constant id. A zero result raises
			// the access-denied HRESULT with a licence message; the full name has already been
			// fetched at that point but is not returned.
			if (fdExtD.Id(id) == 0)
				throw new COMException("License required", unchecked((int)0x80070005));
			return fullName;
		}
		/// <summary>
		/// Create COM object 
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public static object CreateObject(FDObjectInfo info)
		{
			// get_FDObjectByName
			object obj = FDExtMgr.FDObjectByName[info.FullName, info.FDObjType];
			// The lookup name is taken from FullName, and the object comes straight from the
			// manager's FDObjectByName indexer.
			return obj;
		}
		public static object CreateObject(string name, CFDObjType type)
		{
			object obj = FDExtMgr.FDObjectByName[name, type];
			return obj;
		}
		public static object CreateClock()
		{
			// Does not check BoardsCount; it returns the first valid clock object in index order,
			// or null when there is none.
			int totalCount = FDExtMgr.FDObjectsCount;
			for (int index = 0; index < totalCount; index++)
			{
				var objInfo = FDExtMgr.FDObjectInfoByIndex[index];
				if (objInfo.m_FDObjType == CFDObjType.FDObjType_Clock && objInfo.m_Valid >= 1)
				{
					object obj = FDExtMgr.FDObjectByIndex[index, CFDObjType.FDObjType_Clock];
					return obj;
				}
			}
			return null;
		}
	}
}
