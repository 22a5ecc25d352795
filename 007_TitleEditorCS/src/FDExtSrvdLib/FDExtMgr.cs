/*
 * The device manager of the FD boards (COM class FDExtMgr, CLSID 2934125D-8DB2-483F-BCFC-0FEE30F2E533),
 * as FDExtObjectsEnumerator calls it. Its indexed properties are read through indexer objects.
 */
namespace FDExtSrvdLib
{
	public interface FDExtMgr
	{
		int BoardsCount { get; }

		int FDObjectsCount { get; }

		FDObjectInfoIndexer FDObjectInfoByIndex { get; }

		FDObjectNameIndexer FDObjectByName { get; }

		FDObjectIndexIndexer FDObjectByIndex { get; }

		void GetObjectFullName(ref CFDObjectInfo info, out string fullName);
	}

	public interface FDObjectInfoIndexer
	{
		CFDObjectInfo this[int index] { get; }
	}

	public interface FDObjectIndexIndexer
	{
		object this[int index, CFDObjType type] { get; }
	}

	public interface FDObjectNameIndexer
	{
		object this[string name, CFDObjType type] { get; }
	}
}
