// Stand-in for the FD boards' device manager (COM server FDExtMgr, CLSID 2934125D-…, not in the repo): the boards
// and their objects (clocks, title targets, capture inputs) are devices, which this machine has none of. The
// manager counts no board and no object, and refuses every index and name.
using System;
using System.Runtime.InteropServices;

namespace FDExtSrvdLib
{
  [Guid("2934125D-8DB2-483F-BCFC-0FEE30F2E533")]
  public class FDExtMgrClass : FDExtMgr, FDObjectInfoIndexer, FDObjectIndexIndexer, FDObjectNameIndexer
  {
    const int E_INVALIDARG = unchecked((int)0x80070057);

    public int BoardsCount { get { return 0; } }

    public int FDObjectsCount { get { return 0; } }

    public FDObjectInfoIndexer FDObjectInfoByIndex { get { return this; } }

    public FDObjectNameIndexer FDObjectByName { get { return this; } }

    public FDObjectIndexIndexer FDObjectByIndex { get { return this; } }

    CFDObjectInfo FDObjectInfoIndexer.this[int index]
    {
      get { throw NoObject(index); }
    }

    object FDObjectIndexIndexer.this[int index, CFDObjType type]
    {
      get { throw NoObject(index); }
    }

    object FDObjectNameIndexer.this[string name, CFDObjType type]
    {
      get { throw NoObject(name); }
    }

    public void GetObjectFullName(ref CFDObjectInfo info, out string fullName)
    {
      throw NoObject(info.m_BoardIndex);
    }

    static COMException NoObject(object which)
    {
      return new COMException(String.Format("No FD object {0}: no board is installed", which), E_INVALIDARG);
    }
  }
}
