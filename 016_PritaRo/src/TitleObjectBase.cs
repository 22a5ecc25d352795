/*
 * Manages a named group of title regions that is also its own region collection. It tracks a
 * one-based chief region whose task drives the others, plus a z-order base and visibility, and
 * takes grid, screen and frame rate from a parent project. Overrides for adding and removing
 * regions keep the chief flags and a cached name list in step. Task files are XML with a Regions
 * root: loading first validates the whole file with CheckTaskNode, then applies it in a second
 * pass with DeserializeProperties. Errors already shown to the user travel on as
 * ProcessedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Drawing;
using ExtendedInterface.Localization;


namespace PritaRo
{
    public abstract partial class TitleObjectBase : TitleRegionsCollection, IDisposable
    {
        /// <summary>
        /// UNITSMS is UNITS divided by 1000, and NANOSECONDS is UNITS times 100.
        /// </summary>
        public const double NANOSECONDS = 1000000000.0;
        public const double UNITS = 10000000.0;
        public const double UNITSMS = 10000.0;
        /// <summary>
        /// Chief indexes are one-based into Items, so 0 means no region is chief and region i is
        /// chief when the index is i + 1.
        /// </summary>
        public const int NoChiefConst = 0;
        /// <summary>
        /// Element and attribute names are shared by the writer in Serialize and by the readers in
        /// Deserialize, DeserializeProperties and CheckTaskNode, so a change here changes the file
        /// format in both directions.
        /// </summary>
        public const string strRootNode = "Regions";
        public const string strCountXMLAttr = "count";
        public const string strSizeXMLAttr = "size";
        public const string strNameXMLAttr = "name";
        public const string strZOrderBaseXMLAttr = "ZOrderBase";
        public const string strVisibleXMLAttr = "visible";
        public const string strChiefElementXMLAttr = "chief";

        /// <summary>
        /// Standard COM failure code, used as the sticky worst result when CheckTaskNode combines
        /// region results.
        /// </summary>
        const int HResultFail = unchecked((int)0x80004005);
        /// <summary>
        /// A region result that CheckTaskNode downgrades to the warning value 1 instead of treating
        /// it as a failure.
        /// </summary>
        const int HResultRegionWarning = unchecked((int)0x80042000);

        protected static int ObjectCount;

        #region IDisposable Members

        TitleProjectBase _parent;
        protected bool disposed;
        /// <summary>
        /// One-based chief index, NoChiefConst when none. Every collection change reassigns it
        /// through ChiefElementIndex so the IsChief flags follow.
        /// </summary>
        int _chiefElement = NoChiefConst;
        /// <summary>
        /// Cached result of Names, rebuilt on the next read after ResetNames sets it back to null.
        /// </summary>
        string[] _names = null;
        #endregion

        /// <summary>
        /// Z-order base chosen for this object, 0 meaning automatic. _ZOrderBaseReal is the value
        /// actually pushed to the regions and starts from the parent's LastZOrderBase.
        /// </summary>
        int _ZOrderBase;
        int _ZOrderBaseReal;
        string _name;
        /// <summary>
        /// Builds one region from a reader positioned on a region element. Deserialize adds each
        /// result to Items and treats SLExceptionCreateRegion as a failure the user may skip.
        /// </summary>
        protected abstract TitleRegionBase DeserializeRegion(XmlTextReader reader);
        public TitleProjectBase ParentBase
        {
            get { return _parent; }
        }

        #region Log Members

        TitleLog _titleLog = new TitleLog();
        #endregion


        bool _visible = true;
        /// <summary>
        /// Task file name kept for objects with several regions; a single-region object reports its
        /// region's task name instead.
        /// </summary>
        string _fileName = "";

        /// <summary>
        /// The parent must be stored first, because GetUniqueName checks the name against the
        /// parent's other objects. The first free name among TitleObject, TitleObject_0,
        /// TitleObject_1 and so on is taken.
        /// </summary>
        public TitleObjectBase(TitleProjectBase parent)
        {
            _parent = parent;
            _name = GetUniqueName("TitleObject");
            _ZOrderBaseReal = _parent.LastZOrderBase;
        }

        /// <summary>
        /// Suppresses finalization after disposing; Deserialize undoes this with
        /// GC.ReRegisterForFinalize when a disposed object is loaded again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path clears the regions; the finalizer path just marks the object
        /// disposed. The flag is set on every call, so a repeated Dispose does nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Items.Clear();
                }
            }

            disposed = true;
        }

        ~TitleObjectBase()
        {
            Dispose(false);
        }

        public Size GridSize
        {
            get { return ParentBase.GridSize; }
        }

        [Browsable(false)]
        public virtual Size ScreenSize
        {
            get { return ParentBase.ScreenSize; }
        }

        /// <summary>
        /// Width and height of the parent's screen, read again on each access.
        /// </summary>
        [Browsable(false)]
        public int DX
        {
            get { return ScreenSize.Width; }
        }

        [Browsable(false)]
        public int DY
        {
            get { return ScreenSize.Height; }
        }

        [Browsable(false)]
        public virtual bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        [Browsable(false)]
        public virtual int ChiefElementIndex
        {
            get
            {
                return _chiefElement;
            }
            // Values from 0 to Items.Count are accepted. Setting the value rewrites IsChief on
            // every region, so the region at value - 1 is flagged and the rest are cleared, or all
            // are cleared for 0.
            set
            { // 0 - no chief
                if (value < 0 || value > Items.Count)
                    throw new SLArgumentOutOfRangeException(this.TitleLog, Name, value, "Invalid range of chief element.");

                _chiefElement = value;
                int index = ChiefElementIndex - 1;
                for (int i = 0; i < Items.Count; i++)
                {
                    // A failure setting one region's flag is swallowed, so the remaining regions
                    // still get updated.
                    try
                    {
                        Items[i].IsChief = (i == index);

                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// False when no chief is set or when the stored index no longer fits the current Items
        /// count.
        /// </summary>
        public bool ChiefPresent
        {
            get
            {
                return ChiefElementIndex > 0 && ChiefElementIndex <= Items.Count;
            }
        }

        /// <summary>
        /// Position 0 holds the localized None entry and position k holds the name of region k - 1,
        /// matching the one-based ChiefElementIndex. With no regions, the array holds only the None
        /// entry.
        /// </summary>
        public virtual string[] Names
        {
            get
            {
                if (_names == null)
                {
                    _names = new string[Items.Count + 1];
                    int index = 0;
                    _names[index++] = LocStringsResource.None;
                    for (; index <= Items.Count; index++)
                    {
                        _names[index] = Items[index - 1].Name;
                    }
                }

                return _names;
            }
        }

        internal void ResetNames()
        {
            _names = null;
        }

        /// <summary>
        /// Re-applies the unchanged chief index after adding, so the IsChief flags are rewritten to
        /// include the new region.
        /// </summary>
        public override int Add(TitleRegionBase item)
        {
            ResetNames();
            int res = base.Add(item);
            ChiefElementIndex = _chiefElement;
            return res;
        }

        public override void RemoveAt(int index)
        {
            // Keeps the same region chief after removal by shifting its index. With the chief at
            // ChiefElementIndex 3 (index 2), removing index 0 leaves it at ChiefElementIndex 2.
            // Removing the chief itself clears its flag and leaves no chief, since chiefIndex -1
            // becomes 0.
            int chiefIndex = _chiefElement - 1;
            if (index == chiefIndex)
            {
                Items[index].IsChief = false;
                chiefIndex = -1;
            }
            else
            {
                if (chiefIndex > index)
                    chiefIndex--;
            }

            // The chief is reassigned only after the removal, so the setter checks against the new
            // Items.Count and rewrites the flags for the shifted positions.
            base.RemoveAt(index);

            ResetNames();

            ChiefElementIndex = chiefIndex + 1;
        }

        public override void Insert(int index, TitleRegionBase item)
        {
            int chiefIndex = _chiefElement - 1;

            base.Insert(index, item);
            ResetNames();

            // An insert at or before the chief pushes it one place down: a chief at
            // ChiefElementIndex 2 (index 1) with an insert at index 1 becomes ChiefElementIndex 3.
            // With no chief, chiefIndex stays -1 and is written back as 0.
            if (chiefIndex >= index)
                chiefIndex++;
            ChiefElementIndex = chiefIndex + 1;
        }

        public override int AddRange(TitleRegionBase[] x)
        {
            // Like Add, both AddRange overloads re-apply the unchanged chief index so IsChief is
            // rewritten across the enlarged collection.
            int res = base.AddRange(x);
            ResetNames();
            ChiefElementIndex = _chiefElement;
            return res;
        }

        public override int AddRange(TitleRegionsCollection x)
        {
            int res = base.AddRange(x);
            ResetNames();
            ChiefElementIndex = _chiefElement;
            return res;
        }

        public virtual string FileName
        {
            get
            {
                // A single region's runtime task name takes precedence over the stored _fileName.
                if (Items.Count == 1)
                {
                    TitleRegionBase region = Items[0];
                    if (region != null)
                        return region.IRunTime.TaskName;
                }
                
                return _fileName;
            }

            set
            {
                // Null is treated as empty. When GetChiefRegionForTask finds no target, a
                // non-empty value is loaded as a whole task file through LoadTaskFromFile and an
                // empty value clears every region's task. Otherwise the value goes to that single
                // or chief region, after the other regions reload their own tasks.
                if (value == null)
                    value = string.Empty;

                TitleRegionBase region = GetChiefRegionForTask(value);
                if (region == null)
                {
                    if (!string.IsNullOrEmpty(value))
                        LoadTaskFromFile(value);
                    else
                    {
                        foreach (TitleRegionBase item in Items)
                        {
                            item.LoadTask("");
                        }
                    }
                }
                else
                {
                #region for Synchronized Regions
                    // If reloading the other regions fails, the chief's task is cleared. Any
                    // failure empties _fileName before the exception propagates, so _fileName
                    // takes the new value only when everything succeeded.
                    try
                    {
                        if (ChiefPresent)
                        {
                            try
                            {
                                foreach (TitleRegionBase item in Items)
                                {
                                    if (item.IsChief == false)
                                        item.ReloadTask();
                                }
                            }
                            catch
                            {
                                region.LoadTask("");
                                throw;
                            }
                        }
                        region.LoadTask(value);
                    }
                    catch
                    {
                        _fileName = "";
                        throw;
                    }
                #endregion
                    _fileName = value;
                }

                
            }
        }


        /// <summary>
        /// With one region, that region always takes the task. With a chief, a path whose extension
        /// without its dot equals GetTaskExtensionBase (ignoring case) returns null, so the caller
        /// loads it as a task file; any other path goes to the chief region. Without a chief and
        /// with zero or several regions, the result is null.
        /// </summary>
        protected TitleRegionBase GetChiefRegionForTask(string task)
        {
            if (Items.Count == 1)
                return Items[0];
            
            
            if (ChiefPresent)
            {
                if (string.Compare(Path.GetExtension(task).Trim(new char[] { '.' }), GetTaskExtensionBase(), true) == 0)
                    return null;

                return Items[ChiefElementIndex - 1];
            }

            return null;
        }

        public virtual int ZOrderBase
        {
            get
            {
                return _ZOrderBase;
            }
            // Parent preview is switched off for the duration and restored in finally, even when
            // the check throws. A nonzero new value must pass the parent's CheckUniqueZOrder. The
            // own value is zeroed during the check and restored on rejection, so a rejected value
            // leaves the property unchanged.
            set
            {
                bool preview = ParentBase.Preview;
                ParentBase.Preview = false;
                try
                {
                    if (value !=0 && _ZOrderBase != value)
                    {
                        int oldZOrder = _ZOrderBase;
                        _ZOrderBase = 0;
                        if (!ParentBase.CheckUniqueZOrder(value))
                        {
                            _ZOrderBase = oldZOrder;
                            throw new SLArgumentException(this.TitleLog, "ZOrderBaseError");
                        }
                    }

                    _ZOrderBase = value;

                    // The effective value follows a nonzero base at once. Setting 0 while preview
                    // was on keeps the previous effective value; setting 0 with preview off pushes
                    // 0 to the regions.
                    if (_ZOrderBase != 0 || !preview)
                    {
                        ZOrderBaseReal = _ZOrderBase;
                    }
                }
                finally
                {
                    ParentBase.Preview = preview;
                }
            }
        }

        public virtual int ZOrderBaseReal
        {
            get
            {
                return _ZOrderBaseReal;
            }
            // Writes the value into every region's design settings so all regions share the same
            // base.
            set
            {
                _ZOrderBaseReal = value;
                foreach (TitleRegionBase t in Items)
                {
                    t.Design.zOrderBase = _ZOrderBaseReal;
                }
            }
        }

        /// <summary>
        /// A name is unique only if the parent accepts it and no other region here uses it. The
        /// region itself is skipped by a reference comparison through Object, so renaming a region
        /// to its current name passes the local loop.
        /// </summary>
        public virtual bool IsUniqueName(string name, TitleRegionBase region)
        {
            bool result = ParentBase.IsUniqueName(name, region);
            if (!result)
                return result;
            
            foreach (TitleRegionBase t in Items)
            {
                if ((Object)t != (Object)region && t.Name == name)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        protected bool IsUniqueObjectName(string name)
        {
            return ParentBase.IsUniqueObjectName(name, this);
        }

        public string GetUniqueName(string name)
        {
            // Appends or bumps a numeric suffix until the parent reports the name free: Title
            // becomes Title_0, and Title_0 becomes Title_1. A suffix that does not parse as an
            // integer is kept and a new one added, so A_b becomes A_b_0, because Remove runs only
            // after a successful Parse.
            while (!IsUniqueObjectName(name))
            {
                int i = 0;
                int idx = name.LastIndexOf('_');
                if (idx != -1)
                {
                    try
                    {
                        i = int.Parse(name.Substring(idx + 1, name.Length - idx - 1));
                        i++;
                        name = name.Remove(idx, name.Length - idx);
                    }
                    catch
                    {
                        i = 0;
                    }
                }
                name = name + "_" + i.ToString();
            }
            return name;
        }

        /// <summary>
        /// Items returns this object itself, so Items and the inherited collection members act on
        /// the same regions.
        /// </summary>
        [Browsable(false)]
        public TitleRegionsCollection Items
        {
            get
            {
                return this;
            }
        }

        [Browsable(false)]
        public virtual string Name
        {
            get
            {
                return _name;
            }
            // Every assignment passes through GetUniqueName, so the stored name can differ from
            // the value given.
            set
            {
                _name = GetUniqueName(value);
            }
        }

        [Browsable(false)]
        public virtual double FrameRate
        {
            get
            {
                return ParentBase.FrameRate;
            }
        }

        public void ClearRegions()
        {
            Clear();
        }

        /// <summary>
        /// Each region is disposed before removal. The chief index is reset through the field,
        /// bypassing the setter and its IsChief updates.
        /// </summary>
        public override void Clear()
        {
            foreach (TitleRegionBase item in Items)
            {
                item.Dispose();
            }
            base.Clear();
            _chiefElement = NoChiefConst;
        }

        /// <summary>
        /// An explicit nonzero ZOrderBase wins; 0 asks the parent for an automatic base.
        /// </summary>
        protected virtual int GetZOrderBase()
        {
            if (ZOrderBase != 0)
                return ZOrderBase;

            return ParentBase.GetZOrderBaseAuto();
        }

        /// <summary>
        /// Applies the z-order base first, then initializes the regions in order with a shared
        /// counter passed by reference, so each region can advance it for the next. Each region's
        /// status and stop-time events are routed to the overridable hooks below.
        /// </summary>
        protected void InitRegions(object iTitleTarget, object iResourceHolder)
        {
            ZOrderBaseReal = GetZOrderBase();
            int i = 1;
            foreach (TitleRegionBase t in Items)
            {
                t.Init(iTitleTarget, iResourceHolder, ref i);
                t.StatusChangedEvent += new TitleRegionBase.StatusChangedHandle(item_StatusChangedEvent);
                t.StopTimeChangedEvent += new TitleRegionBase.StopTimeChangedHandle(item_StopTimeChangedEvent);
            }
        }

        /// <summary>
        /// These handlers forward region events to the virtual hooks, which do nothing unless a
        /// subclass overrides them.
        /// </summary>
        void item_StopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
        {
            RegionStopTimeChangedEvent(e);
        }

        void item_StatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
        {
            RegionStatusChangedEvent(e);
        }
        
        protected virtual void RegionStopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
        { }
        
        protected virtual void RegionStatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
        { }

        /// <summary>
        /// Only the disposing path touches the regions: it detaches the handlers added in
        /// InitRegions and uninitializes each region.
        /// </summary>
        protected void UninitRegions(bool disposing)
        {
			if (disposing == true)
			{
                foreach (TitleRegionBase t in Items)
                {
                    t.StatusChangedEvent -= item_StatusChangedEvent;
                    t.StopTimeChangedEvent -= item_StopTimeChangedEvent;
                    t.Uninit();
                }
			}
        }

        /// <summary>
        /// Applies saved properties to regions already in Items, matching by name. With taskOnly
        /// false, the count must equal Items.Count and the chief attribute is applied; with
        /// taskOnly true, both are ignored. In both modes the name attribute must equal Name, and a
        /// missing one reads as empty.
        /// </summary>
        public void DeserializeProperties(XmlTextReader reader, bool taskOnly)
        {
            // Starts with every region index. Indexes are removed as their region elements are
            // read, leaving only the regions the XML did not mention.
            Collection<int> Indexes = new Collection<int>();
            for (int i = 0; i < Items.Count; i++)
                Indexes.Add(i);
            int count = -1;
            if (!taskOnly)
            {
                if (reader[strCountXMLAttr] == null)
                {
                    string strCountXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, strRootNode);
                    throw new SLXmlException(this.TitleLog, strCountXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
                }

                count = int.Parse(reader[strCountXMLAttr], NumberStyles.Integer);
                if (count != Items.Count)
                {
                    string message = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskCountWrong", Environment.NewLine);
                    throw new SLXmlException(this.TitleLog, message, null, reader.LineNumber, reader.LinePosition);
                }
            }
            string name = string.Empty;
            if (reader[strNameXMLAttr] != null)
            {
                name = reader[strNameXMLAttr];
            }
            
            if (name != Name)
            {
                string message = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskNameWrong", Environment.NewLine, name, Name);
                throw new SLXmlException(this.TitleLog, message, null, reader.LineNumber, reader.LinePosition);
            }

            try
            {
                // A missing or invalid visible attribute makes the object visible instead of
                // failing.
                Visible = XmlConvert.ToBoolean(reader[strVisibleXMLAttr]);
            }
            catch
            {
                Visible = true;
            }
            int chief = 0;

            if (!taskOnly)
            {
                try
                {
                    chief = XmlConvert.ToInt32(reader[strChiefElementXMLAttr]);
                }
                catch
                {
                    chief = 0;
                }
            }

            int curDepth = reader.Depth;

            // Reads until the reader returns to the depth of the Regions element, which is its end
            // tag. The name test also matches region end tags, but those carry no attributes, so
            // FindRegionByName gets null and skips them.
            while (reader.Read() && reader.Depth != curDepth)
            {
                if (reader.Name == "region")
                {
                    TitleRegionBase region = FindRegionByName(reader[strNameXMLAttr]);
                    if (region != null)
                    {
                        Indexes.Remove(Items.IndexOf(region));
                        region.DeserializeProperties(reader);
                    }
                }
            }

            // A chief beyond the saved count falls back to no chief; for example, chief 5 with
            // count 3 gives 0.
            if (!taskOnly)
                ChiefElementIndex = chief > count ? NoChiefConst : chief;
            
            // Regions that the task file did not name reload their own task.
            if (taskOnly)
            {
                foreach (int index in Indexes)
                {
                    TitleRegionBase region = Items[index];
                    if (region != null)
                    {
                        region.ReloadTask();
                    }
                }
            }
        }

        /// <summary>
        /// Validation-only form: any problem in the task node is thrown rather than returned.
        /// </summary>
        protected void CheckTaskNode(XmlTextReader reader)
        {
            bool loop;
            uint hrRes;
            string errorMsg;
            double duration;
            CheckTaskNode(reader, false, out loop, out hrRes, out errorMsg, out duration);
        }

        /// <summary>
        /// Checks a task file's Regions node against this object without changing it, combining
        /// each region's result into one code, message, loop flag and duration. With getInfo false,
        /// any warning or failure is thrown as an ExternalException; with getInfo true, it is
        /// returned through hrRes and errorMsg.
        /// </summary>
        protected void CheckTaskNode(XmlTextReader reader, bool getInfo, out bool loop, out uint hrRes, out string errorMsg, out double duration)
        {
            int hr = 0;
            hrRes = unchecked((uint)HResultFail);
            if (reader[strCountXMLAttr] == null)
            {
                string strCountXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, strRootNode);
                throw new SLXmlException(this.TitleLog, strCountXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
            }

            // The count is parsed only so that a malformed value raises FormatException or
            // OverflowException; the number itself is not compared with Items.Count here.
            int.Parse(reader[strCountXMLAttr], NumberStyles.Integer);

            string name = string.Empty;
            if (reader[strNameXMLAttr] == null)
            {
                string strNameXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strNameXMLAttr, strRootNode);
                throw new SLXmlException(this.TitleLog, strNameXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
            }

            name = reader[strNameXMLAttr];
            if (name != Name)
            {
                string message = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskNameWrong", Environment.NewLine, name, Name);
                throw new SLXmlException(this.TitleLog, message, null, reader.LineNumber, reader.LinePosition);
            }


            loop = false;
            int maxEndTime = 0;
            int curDepth = reader.Depth;
            errorMsg = string.Empty;
            // loopState holds either the chief region's verdict or, with no chief, bits OR-ed per
            // region state: 1 for state 0, 2 for state 1 and 4 for state 2.
            int loopState = 0;
            bool chanFound = false;
            int maxEndTimeAtStart = 0;
            StringBuilder sb = new StringBuilder();
            while (reader.Read() && reader.Depth != curDepth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "region")
                {
                    int RegionState = 0;
                    int curEndTime = 0;
                    int curHrRes = 0;
                    string curErrorMsg;
                    bool isChief = false;
                    try
                    {
                        string regName = reader[strNameXMLAttr];
                        if (regName == null)
                        {
                            string strNameXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strNameXMLAttr, strRootNode);
                            throw new SLXmlException(this.TitleLog, strNameXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
                        }

                        TitleRegionBase item = FindRegionByName(regName);

                        if (item == null)
                        {
                            string message = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskRegionNameWrong", Environment.NewLine, regName);
                            throw new SLXmlException(this.TitleLog, message, null, reader.LineNumber, reader.LinePosition);
                        }

                        int index = Items.IndexOf(item);
                        if (index != -1 && index == ChiefElementIndex - 1)
                            isChief = true;

                        item.CheckTask(reader, getInfo, out RegionState, out curHrRes, out curErrorMsg, out curEndTime);
                    }
                    catch (System.Runtime.InteropServices.ExternalException eLoc)
                    {
                        // Per-region exceptions, including unknown region names, become that
                        // region's result code and message, so checking goes on with the next
                        // region.
                        curHrRes = eLoc.ErrorCode;
                        curErrorMsg = eLoc.Message;
                    }
                    catch (Exception exGenerall)
                    {
                        curHrRes = HResultFail;
                        curErrorMsg = exGenerall.Message;
                    }

					// With a chief, only the chief region sets the end time and the loop state (2
					// when its state is nonzero, else 1). chanFound is set so the chief's end time
					// is used as the duration.
					if (ChiefElementIndex > 0)
					{
						chanFound = true;
						if (isChief)
						{
							maxEndTime = curEndTime;
							loopState = RegionState != 0 ? 2 : 1;
						}
					}
					else
					{
						// Without a chief, regions in state 2 feed only maxEndTimeAtStart and all
						// others feed maxEndTime and set chanFound, so state-2 end times count
						// only when no other region was seen.
						switch (RegionState)
						{
							case 2:
								loopState |= 4;
								break;
							case 1:
								loopState |= 2;
								break;
							default:
								loopState |= 1;
								break;
						}

						if (RegionState == 2)
						{
							maxEndTimeAtStart = Math.Max(maxEndTimeAtStart, curEndTime);
						}
						else
						{
							maxEndTime = Math.Max(maxEndTime, curEndTime);
							chanFound = true;
						}
					}
                    
                    // Nonzero codes are normalized: the region warning and 1 become the warning 1,
                    // and everything else becomes HResultFail. A failure sticks once reached, so
                    // warning then failure gives HResultFail, and failure then warning stays
                    // HResultFail. Each message goes on its own line.
                    if (curHrRes != 0 || (curHrRes == 1 && curErrorMsg != string.Empty))
                    {
                        if (curHrRes == HResultRegionWarning || curHrRes == 1)
                            curHrRes = 1;
                        else
                            curHrRes = HResultFail;



                        if (hr != HResultFail)
                            hr = curHrRes;

                        sb.Append(curErrorMsg);
                        sb.Append(Environment.NewLine);
                    }
                }
            }

            if (hr != 0 || sb.Length > 0)
            {
                if (!getInfo)
                {
                    throw new System.Runtime.InteropServices.ExternalException(sb.ToString(), hr);
                }
                errorMsg = sb.ToString();
            }

            // Worked cases: states 0 and 1 give loopState 3, which loops; states 0 and 2 give 5,
            // which does not; state 2 alone gives 4, which loops. A chief verdict of 2 loops and 1
            // does not.
            loop = ((loopState & 2) != 0 || loopState == 4);

            // End times are divided by FrameRate, so 250 at a FrameRate of 25 gives a duration of
            // 10.
            if (chanFound)
                duration = maxEndTime / FrameRate;
            else
                duration = maxEndTimeAtStart / FrameRate;

            hrRes = (UInt32)hr;
        }

        /// <summary>
        /// Returns the first region whose name matches exactly, or null for a null or empty name.
        /// </summary>
        protected TitleRegionBase FindRegionByName(string regionName)
        {
            if (!string.IsNullOrEmpty(regionName))
            {
                foreach (TitleRegionBase item in Items)
                {
                    if (regionName == item.Name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Clears the task by assigning null to FileName, which the setter turns into an empty
        /// value; any failure is swallowed.
        /// </summary>
        protected void ClearTask()
        {
            try
            {
                FileName = null;
            }
            catch
            {}
        }

        /// <summary>
        /// Scans forward to the first Regions element and validates only that node. Parse errors
        /// are rewrapped as SLXmlException with the reader's line and position.
        /// </summary>
        protected void CheckTask(XmlTextReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                    {
                        CheckTaskNode(reader);
                        break;
                    }
                }
            }
            catch (FormatException expFo)
            {
                throw new SLXmlException(this.TitleLog, expFo.Message, expFo, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException expOf)
            {
                throw new SLXmlException(this.TitleLog, expOf.Message, expOf, reader.LineNumber, reader.LinePosition);
            }
        }

        /// <summary>
        /// Same scan as CheckTask, but the node is applied with DeserializeProperties in task-only
        /// mode.
        /// </summary>
        protected void LoadTask(XmlTextReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                    {
                        DeserializeProperties(reader, true);
                        break;
                    }
                }
            }
            catch (FormatException expFo)
            {
                throw new SLXmlException(this.TitleLog, expFo.Message, expFo, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException expOf)
            {
                throw new SLXmlException(this.TitleLog, expOf.Message, expOf, reader.LineNumber, reader.LinePosition);
            }
        }

        /// <summary>
        /// Opens the file twice because XmlTextReader reads forward only: the first pass validates
        /// the whole task and throws before anything changes, and the second applies it. Any
        /// failure clears the task, exceptions not yet processed are shown first, and none reach
        /// the caller.
        /// </summary>
        public void LoadTaskFromFile(string fileName)
        {
            // The destination file name is recorded before any reading, so it stays set even when
            // loading fails.
            TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;

            XmlTextReader reader = null;
            try
            {
                using (FileStream s = File.OpenRead(fileName))
                {
                    reader = new XmlTextReader(s);
                    reader.XmlResolver = null;
                    CheckTask(reader);
                    // The first reader is closed and nulled so the finally block does not close it
                    // again.
                    reader.Close();
                    reader = null;
                }

                using (FileStream s = File.OpenRead(fileName))
                {
                    reader = new XmlTextReader(s);
                    reader.XmlResolver = null;
                    LoadTask(reader);
                }

                // _fileName is set only after both passes succeed.
                _fileName = fileName;
            }
            catch (ProcessedException)
            {
                ClearTask();
            }
            catch (Exception exLoc)
            {
                Error.Show(exLoc);
                ClearTask();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Reports a task file's loop flag, result code, messages and duration without loading it.
        /// Outputs start as no loop, 0, empty and 0, and a failure while reading becomes
        /// HResultFail with the exception message. Opening the file sits outside the try, so a
        /// missing or unreadable file still throws to the caller.
        /// </summary>
        public void CheckAndGetTaskInfo(string fileName, out bool loop, out uint hr,  out string errorMsg, out double duration)
        {
            loop = false;
            hr = 0;
            duration = 0;
            errorMsg = string.Empty;

            TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;

            using (FileStream s = File.OpenRead(fileName))
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(s);
                    reader.XmlResolver = null;
                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                            {
                                CheckTaskNode(reader, true, out loop, out hr, out errorMsg, out duration);
                                break;
                            }
                        }
                    }
                    catch (FormatException expFo)
                    {
                        throw new SLXmlException(this.TitleLog, expFo.Message, expFo, reader.LineNumber, reader.LinePosition);
                    }
                    catch (OverflowException expOf)
                    {
                        throw new SLXmlException(this.TitleLog, expOf.Message, expOf, reader.LineNumber, reader.LinePosition);
                    }
                }
                catch (Exception exLoc)
                {
                    hr = unchecked((uint)HResultFail);
                    errorMsg = exLoc.Message;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

        }

        /// <summary>
        /// A single region supplies its own file mask. Otherwise the localized filter is built from
        /// this object's task extension and the base extension, and a chief region's mask is
        /// appended after the '|' separator used by file dialog filters.
        /// </summary>
        public string GetTaskFilter()
        {
            if (Items.Count == 1)
            {
                TitleRegionBase region = Items[0];
                if (region != null)
                    return region.IRunTime.GetFileMask();
            }

            string res = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "TaskFilter", GetTaskExtension(), GetTaskExtensionBase());
            
            if (ChiefPresent)
            {
                TitleRegionBase region = Items[ChiefElementIndex - 1];
                if (region != null)
                    res += "|" + region.IRunTime.GetFileMask();

            }

            return res;
        }

        /// <summary>
        /// Builds the regions from a Regions element; LoadFromStream clears Items before calling
        /// it. A disposed object is revived by re-registering its finalizer and clearing the flag.
        /// </summary>
        public void Deserialize(XmlTextReader reader)
        {
            if (disposed)
            {
                GC.ReRegisterForFinalize(this);
                disposed = false;
            }


            if (reader[strNameXMLAttr] != null)
            {
                // The name goes through the Name setter, so a clash with another object gets a
                // suffix instead of the saved name.
                Name = reader[strNameXMLAttr];
            }
            // The log is attached under the final name before any regions are read.
            SetLogObjectInternal(ParentBase.TitleLog.ISLLogging);
            int count = -1;
            if (reader[strCountXMLAttr] == null)
            {
                string strCountXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, strRootNode);
                throw new SLXmlException(this.TitleLog, strCountXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
            }
            
            count = int.Parse(reader[strCountXMLAttr], NumberStyles.Integer);

            // -1 marks a missing ZOrderBase attribute. A present value goes through the setter and
            // its uniqueness check, which may throw.
            int ZOrder = -1;
            if (reader[strZOrderBaseXMLAttr] != null)
            {
                ZOrder = int.Parse(reader[strZOrderBaseXMLAttr], NumberStyles.Integer);
            }
            if (ZOrder != -1) 
                ZOrderBase = ZOrder;

            try
            {
                Visible = XmlConvert.ToBoolean(reader[strVisibleXMLAttr]);
            }
            catch
            {
                Visible = true;
            }

            int chief = 0;

            try
            {
                chief = XmlConvert.ToInt32(reader[strChiefElementXMLAttr]);
            }
            catch
            {
                chief = 0;
            }

            
            int curDepth = reader.Depth;

            int loadCount = 0;

            // Every region element counts toward loadCount, even when creation fails and the user
            // chooses to continue, so a skipped region does not trip the count check. Declining
            // aborts with ProcessedException. Script elements go to DeserializeScript.
            while (reader.Read() && reader.Depth != curDepth)
            {
                if (reader.Name == "region")
                {
                    try
                    {
                        Items.Add(DeserializeRegion(reader));
                    }
                    catch (SLExceptionCreateRegion ex)
                    {
                        if (WarningBox.Show(ex, "Unknown", WarningBox.MessageType.WarningCreation) != DialogResult.Yes)
                            throw new ProcessedException(ex);
                    }
                    loadCount++;

                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == strScriptXMLNode)
                {
                    DeserializeScript(reader);
                }
            }

            if (count != loadCount)
            {
                string strCountXMLAttrMessage = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeCountWrong", strCountXMLAttr, strRootNode);
                throw new SLXmlException(this.TitleLog, strCountXMLAttrMessage, null, reader.LineNumber, reader.LinePosition);
            }

            // A chief beyond the saved count falls back to no chief. Scripting is set up only
            // after all regions exist.
            ChiefElementIndex = chief > count ? NoChiefConst : chief;
            if (ScriptCode != null)
                SetupScripting(ScriptCode);
            
            // try to set filename, if not already done
            string taskPropName = TitleProperties.TitlePropertySpecFileName.DestinationFileName;
            // With several regions loaded and no file name yet, the name is derived from the
            // destination file name. Path.ChangeExtension replaces the last extension with
            // GetTaskExtension, so show.x becomes show.Name.ext.
            if (taskPropName != null && taskPropName != string.Empty && loadCount > 1 && FileName == string.Empty)
                _fileName = Path.ChangeExtension(taskPropName, GetTaskExtension());

        }

        /// <summary>
        /// Applies a full property set (not task-only) to the existing regions. Exceptions not yet
        /// processed are shown once and rethrown as ProcessedException, so callers know the user
        /// has already seen them.
        /// </summary>
        public void LoadPropertiesFromStream(Stream stream)
        {
            XmlTextReader reader = null;
            try 
            {
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                        {
                            DeserializeProperties(reader, false);
                            break;
                        }

                    }
                }
                catch (FormatException expFo)
                {
                    throw new SLXmlException(this.TitleLog, expFo.Message, expFo, reader.LineNumber, reader.LinePosition);
                }
                catch (OverflowException expOf)
                {
                    throw new SLXmlException(this.TitleLog, expOf.Message, expOf, reader.LineNumber, reader.LinePosition);
                }
            }
            catch (ProcessedException)
            {
                throw;
            }
            catch (Exception exLoc)
            {
                Error.Show(exLoc);
                throw new ProcessedException(exLoc);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Replaces all regions from a stream and rejects a stream that yields no regions as a bad
        /// project file. Regions are cleared before loading and again on any failure, so a failed
        /// load leaves the object empty rather than half-filled.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            ClearRegions();

            XmlTextReader reader = null;
            try 
            {
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                        {
                            Deserialize(reader);
                            break;
                        }

                    }

                    if (Items.Count == 0)
                    {
                        throw new SLXmlException(this.TitleLog, LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "BadProjectFile"));
                    }
                }
                catch (FormatException expFo)
                {
                    throw new SLXmlException(this.TitleLog, expFo.Message, expFo, reader.LineNumber, reader.LinePosition);
                }
                catch (OverflowException expOf)
                {
                    throw new SLXmlException(this.TitleLog, expOf.Message, expOf, reader.LineNumber, reader.LinePosition);
                }
            }
            catch (ProcessedException)
            {
                ClearRegions();
                throw;
            }

            catch (Exception exLoc)
            {
                Error.Show(exLoc);
                ClearRegions();
                throw new ProcessedException(exLoc);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        public void Serialize(System.Xml.XmlWriter xmlWr, bool saveTaskOnly)
        {
            // Writes the whole object, or only its task data, with this object as the region
            // collection.
            Serialize(xmlWr, Items, Name, ZOrderBase, saveTaskOnly);
        }

        /// <summary>
        /// Save title task info in a titler stream
        /// </summary>
        /// <param name="xmlWr">Destinated XML writer</param>
        /// <param name="Items">All regions that will save</param>
        /// <param name="name">Task name</param>
        /// <param name="zOrderBase">The z-Order of the task</param>
        /// <param name="saveTaskOnly">Flag if only task.</param>
        public static void Serialize(System.Xml.XmlWriter xmlWr, TitleRegionsCollection Items, string name, int zOrderBase, bool saveTaskOnly)
        {
            Serialize(xmlWr, Items, name, zOrderBase, saveTaskOnly, null, true);
        }

        static void Serialize(System.Xml.XmlWriter xmlWr, TitleRegionsCollection Items, string name, int zOrderBase, bool saveTaskOnly, DrasaNor.RenroNorFullCert fullCert, bool saveScriptProperty)
        {
            // Writes the Regions element that Deserialize and DeserializeProperties read back. The
            // count is always written. ZOrderBase, and for a TitleObjectBase also visible and
            // chief, are written only outside task-only saves. The name is written only when
            // non-empty, then each region follows, and the script only outside task-only saves.
            xmlWr.WriteStartElement(strRootNode);

            xmlWr.WriteAttributeString(strCountXMLAttr, Items.Count.ToString()); // (count)
            if (!saveTaskOnly)
            {
                xmlWr.WriteAttributeString(strZOrderBaseXMLAttr, zOrderBase.ToString());
                TitleObjectBase tb = Items as TitleObjectBase;
                if (tb != null)
                {
                    xmlWr.WriteAttributeString(strVisibleXMLAttr, XmlConvert.ToString(tb.Visible));
                    xmlWr.WriteAttributeString(strChiefElementXMLAttr, XmlConvert.ToString(tb.ChiefElementIndex));
                }
            }
            if (name != null && name != string.Empty)
            {
                xmlWr.WriteAttributeString(strNameXMLAttr, name);
            }

            foreach (TitleRegionBase item in Items)
            {
                item.Save(xmlWr, saveTaskOnly);
            }
            TitleObjectBase scripted = Items as TitleObjectBase;
            if (scripted != null && !saveTaskOnly)
                scripted.SerializeScript(xmlWr, fullCert, saveScriptProperty);

            xmlWr.WriteEndElement();
        }

        public void SaveToStream(Stream stream)
        {
            XmlTextWriter xmlWr = null;
            try
            {
                // Writes a full, indented UTF-16 document with a standalone declaration. The
                // writer is flushed before closing, and a MemoryStream has its capacity trimmed to
                // the written length.
                xmlWr = new XmlTextWriter(stream, Encoding.Unicode);
                xmlWr.Formatting = Formatting.Indented;
                xmlWr.Indentation = 4;
                xmlWr.WriteStartDocument(true);
                // write the content programatically: 
                Serialize(xmlWr, false);
                xmlWr.WriteEndDocument();
            }
            catch (ProcessedException)
            {
                throw;
            }
            catch (Exception exLoc)
            {
                Error.Show(exLoc);
                throw new ProcessedException(exLoc);
            }
            finally
            {
                if (xmlWr != null)
                {
                    xmlWr.Flush();
                    if (stream is MemoryStream)
                        ((MemoryStream)stream).Capacity = (int)stream.Length;
                    xmlWr.Close();
                }
            }
        }

        public string GetTaskExtension()
        {
            // Joins Name, a dot and the localized extension, giving Name.ext; GetTaskExtensionBase
            // returns the extension alone.
            string fileName = Name;
            fileName += ".";
            fileName += LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");
            return fileName;
        }

        public static string GetTaskExtensionBase()
        {
            return LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");
        }

        public void SaveTask(string fileName)
        {
            // Normalizes the path to end with Name.ext. With the name Crawl and the extension ext,
            // show and show.Crawl both become show.Crawl.ext by appending, and show.ext or a path
            // with the project extension becomes show.Crawl.ext through Path.ChangeExtension. Only
            // task data is written.
            if (!fileName.EndsWith(GetTaskExtension()))
            {
                if (fileName.EndsWith(Name))
                {
                    fileName += ".";
                    fileName += GetTaskExtensionBase();
                }
                else if (fileName.EndsWith(GetTaskExtensionBase()) || fileName.EndsWith(TitleProjectBase.GetProjectExtension()))
                {
                    fileName = Path.ChangeExtension(fileName, GetTaskExtension());
                }
                else
                {
                    fileName += ".";
                    fileName += GetTaskExtension();
                }
            }

            using (FileStream s = File.Create(fileName))
            {
                XmlTextWriter xmlWr = null;

                try
                {
                    xmlWr = new XmlTextWriter(s, Encoding.Unicode);
                    xmlWr.Formatting = Formatting.Indented;
                    xmlWr.Indentation = 4;
                    xmlWr.WriteStartDocument(true);
                    // write the content programatically: 
                    Serialize(xmlWr, true);
                    xmlWr.WriteEndDocument();
                }
                finally
                {
                    if (xmlWr != null)
                    {
                        xmlWr.Flush();
                        xmlWr.Close();
                    }
                }
            }
        }


        public TitleLog TitleLog
        {
            get { return _titleLog; }
        }

        public void SetLogObjectInternal(object iUnknown)
        {
            // Binds the log under this object's name, then hands the resulting logging interface
            // to each region now in Items; regions added later are not covered by this call.
            TitleLog.SetLogObject(iUnknown, Name);
            foreach (TitleRegionBase region in Items)
            {
                region.SetLogObject(TitleLog.ISLLogging);
            }
        }

        protected void ClearLogObjectInternal()
        {
            TitleLog.ClearLogObject();
        }
    }
}
