/*
 * Wraps one COM title component as a region of a parent title object, exposing its design, runtime
 * and alpha interfaces along with a property bag built from the component's own property list. A
 * region is built either from a CLSID and rectangle or from a region XML element. Save writes that
 * same element shape back, and CheckTask reads it only to query a task's loop count and duration.
 * Init and Uninit bracket runtime use, and automatic z-orders are picked against a static table
 * shared by all regions. Load failures go through WarningBox: a Yes answer lets loading continue,
 * and any other answer becomes a ProcessedException.
 */
#region Using directives

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;

using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;
using LogotypeLib;
using SLLogDllLib; 

#endregion

namespace PritaRo
{

    public partial class TitleRegionBase : ISLTMTitleCallback, ISLTMTitleCallbackStatus, IDisposable
    {
        #region Static

        /// <summary>
        /// Shared by every region in the process. Init tests absolute z-order values against its
        /// keys, and Dispose removes a region's nonzero Design.zOrder from it.
        /// </summary>
        public static Hashtable ZOrderCollection = new Hashtable();

        /// <summary>
        /// Empties the shared z-order table, so later automatic picks in Init no longer skip values
        /// that were taken earlier.
        /// </summary>
        public static void ResetCount() 
        {
            ZOrderCollection.Clear();
        }
        #endregion


        #region Data
        public const int defAlignX = 16;
        public const int defAlignY = 2;
        /// <summary>
        /// Element and attribute names that Save writes and that DeserializeProperties and
        /// CheckTask read back. A saved element can be loaded only if both sides use the same
        /// strings.
        /// </summary>
        public const string strRootNode = "region";
        public const string strClsidXMLAttr = "CLSID"; //do not change
        public const string strNameXMLAttr = "name"; //do not change
        public const string strTaskNode = "FileName"; //do not change
        public const string strVisibleXMLAttr = "visible";

        /// <summary>
        /// Passed to the component's Init as 1 or 0 in CreateIDesign.
        /// </summary>
        public readonly bool _designMode;
        /// <summary>
        /// The single COM instance behind _design, _iRunTime and _iCommonAlpha. Those fields are
        /// casts of this object, so it is the one reference that Dispose and the creation error
        /// paths release.
        /// </summary>
        protected object _titleComObject;
        protected Guid _titleClsid = Guid.Empty;
        /// <summary>
        /// Holds one TitlePropertySpec per component property, appended by CreateIDesign in the
        /// component's property-index order.
        /// </summary>
        private TitleProperties.TitlePropertyBag _properties = new TitleProperties.TitlePropertyBag();
        private ISLTMTitleDesign _design;
        private ISLTMTitleRunTime2 _iRunTime;
        private IPritaRoAlpha _iCommonAlpha;
        private TitleObjectBase _parent;
        private bool _visible = true;
        private TitleLog _titleLog = new TitleLog();
        protected bool disposed;
        #endregion

        #region Properties

        public ISLTMTitleDesign Design
        {
            get
            {
                return _design;
            }
        }
        public ISLTMTitleRunTime2 IRunTime
        {
            get
            {
                return _iRunTime;
            }
        }
        public IPritaRoAlpha ICommonAlpha
        {
            get
            {
                return _iCommonAlpha;
            }
        }
        public PropertyBag PropertyBag
        {
            get { return _properties; }
        }

        protected TitleObjectBase ParentBase
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The component is created first because Location, Rect and Design.name all delegate to
        /// it. The component's name is then made unique among the parent's regions, and any failure
        /// is rethrown unchanged.
        /// </summary>
        public TitleRegionBase(bool designMode, TitleObjectBase parent, Guid clsid, Rectangle rc)
        {
            try
            {
                _parent = parent;
                _designMode = designMode;

                CreateIDesign(clsid, ParentBase.ScreenSize);

                Location = new Point(rc.Left, rc.Top);
                Rect = rc;

        Design.name = GetUniqueName(Design.name);
                            
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// When the component's zOrder is 0 (automatic), the caller's counter is advanced past
        /// every value whose absolute form ZOrderBaseReal + zOrder is already a key of
        /// ZOrderCollection. The counter is then left one past the chosen value, ready for the next
        /// region. Example: base 100, counter 0, keys 100 and 101 present: Init receives 102 and
        /// the counter ends at 3. A fixed zOrder passes 0 and leaves the counter unchanged.
        /// </summary>
        public virtual void Init(object target, object resHolder, ref int zOrder)
        {
            if (Design.zOrder == 0) //if zOrder is Autmatic then uniue zOrder value has to be choosen
            {
                while (ZOrderCollection.Contains(ParentBase.ZOrderBaseReal + zOrder) == true)
                    zOrder++;

                IRunTime.Init(target, resHolder, ParentBase.ZOrderBaseReal + zOrder, (int)ParentBase.FrameRate);
                zOrder++;
            }
            else
            {
                IRunTime.Init(target, resHolder, 0, (int)ParentBase.FrameRate);
            }
        }
        public virtual void Uninit() 
        {
            IRunTime.Uninit();
        }
        /// <summary>
        /// Reads and writes the flag two levels up, on the parent's own parent, so every region
        /// under that object sees one value.
        /// </summary>
        public bool Preview
        {
            get
            {
                return ParentBase.ParentBase.Preview;
            }
            set
            {
                ParentBase.ParentBase.Preview = value;
            }
        }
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
        /// <summary>
        /// True only when both this region and its parent are visible; the Visible property alone
        /// ignores the parent.
        /// </summary>
        public bool IsVisible()
        {
            return (_visible && ParentBase.Visible);
        }


        /// <summary>
        /// Expects the reader on a region element. DeserializeProperties creates the component from
        /// the element's CLSID attribute and consumes the element before the name is made unique.
        /// </summary>
        public TitleRegionBase(bool designMode, TitleObjectBase parent, XmlTextReader reader)
        {
            _parent = parent;
            _designMode = designMode;

            DeserializeProperties(reader);

      Design.name = GetUniqueName(Design.name);
        }

        #endregion

        public void DeserializeProperties(XmlTextReader reader)
        {
            // Logging is set up under the element's name attribute, or under a fixed default,
            // before anything below can throw, so the SLXmlExceptions raised here log through this
            // region's TitleLog.
            string name = "TitleRegion";
            if (reader[strNameXMLAttr] != null)
                name = reader[strNameXMLAttr];

            SetLogObjectInternal(ParentBase.TitleLog.ISLLogging, name);

            Guid clsid = reader[strClsidXMLAttr] != null ? new Guid(reader[strClsidXMLAttr]) : Guid.Empty;

            // A missing CLSID attribute is reported only after reading forward to the next node at
            // the element's starting depth (normally its end tag). This moves the reader past the
            // element's content before the throw.
            if (clsid == Guid.Empty)
            {
                string strErr = LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLAttributeIsMissing", strClsidXMLAttr, strRootNode);
                int skipDepth = reader.Depth;
                while (reader.Read() && reader.Depth != skipDepth)
                    ;
                throw new SLXmlException(TitleLog, strErr, null, reader.LineNumber, reader.LinePosition);
            }

            try
            {
                // A region that already has a component keeps it and accepts only an element with
                // the same CLSID; otherwise the component is created here. On any failure the rest
                // of the element is skipped the same way before rethrowing.
                if (_titleClsid == Guid.Empty)
                    CreateIDesign(clsid, ParentBase.ScreenSize);
                else
                     if (clsid != _titleClsid)
                    {
                        string strErr = LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLClsidWrong", Name);
                        throw new SLXmlException(TitleLog, strErr, null, reader.LineNumber, reader.LinePosition);
                    }
            }
            catch 
            {
                int curDepth = reader.Depth;
                while (reader.Read() && reader.Depth != curDepth)
                    ;
                throw;
            }
            // XmlConvert.ToBoolean throws on a missing or malformed attribute, so in either case
            // the region becomes visible.
            try
            { 
                Visible = XmlConvert.ToBoolean(reader[strVisibleXMLAttr]);
            }
            catch 
            { 
                Visible = true;
            }

            // Property values are pushed between BeginInit and EndInit. EndInit sits in finally so
            // it still runs when loading stops early, and its failures get the same
            // Yes-to-continue choice as property failures.
            Design.BeginInit();
            try
            {
                int curDepth = reader.Depth;
                while (reader.Read() && reader.Depth != curDepth)
                {
                    try
                    {
                        // Nameless nodes such as text and whitespace are skipped. Every named node
                        // is looked up in the property bag by its decoded name, and an unknown
                        // name becomes an SLXmlException that the handlers below deal with by its
                        // type.
                        if (reader.Name == string.Empty)
                            continue;

                        int prop_i = PropertyBag.Properties.IndexOf(XmlConvert.DecodeName(reader.Name));
                        if (prop_i == -1)
                        {
                            string strErr = LocalizationManager.Inst.FormatP(typeof(TitleRegionBase), this.Design.name, "NameNotPresent", XmlConvert.DecodeName(reader.Name), this.Design.name);
                            throw new SLXmlException(TitleLog, strErr, null, reader.LineNumber, reader.LinePosition);
                        }

                        TitleProperties.TitlePropertySpec spec;
                        spec = (TitleProperties.TitlePropertySpec)PropertyBag.Properties[prop_i];
                        spec.Deserialize(reader);
                    }
                    catch (ProcessedException)
                    {
                        // A failure the user has already been shown passes straight up without a
                        // second box.
                        throw;
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // For COM errors WarningBox picks warning or error style from the HRESULT.
                        // Only a Yes answer keeps the loop going on to the next property.
                        if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name))
                            throw new ProcessedException(ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is always offered as a warning, so the user can answer
                        // Yes and continue.
                        if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name, WarningBox.MessageType.Warning))
                            throw new ProcessedException(ex);
                    }
                }
            }
            finally
            {
                try
                {
                    Design.EndInit();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name))
                        throw new ProcessedException(ex);
                }
                catch (Exception ex)
                {
                    if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name, WarningBox.MessageType.Warning))
                        throw new ProcessedException(ex);
                }
            }
        }

        public void CheckTask(XmlTextReader reader, bool getInfo, out int loop, out int hr, out string errorMsg, out int duration)
        {
            // All out values start at zero or empty, and that is what the caller gets whenever
            // nothing below sets them.
            loop = 0;
            duration = 0;
            hr = 0;
            errorMsg = string.Empty;


            // The element is only checked against the live component, never used to create one.
            // Its CLSID must be non-empty and equal to this region's.
            Guid clsid = new Guid(reader[strClsidXMLAttr]);

            if (clsid == Guid.Empty)
            {
                string strErr = LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLAttributeIsMissing", strClsidXMLAttr, strRootNode);
                throw new SLXmlException(TitleLog, strErr, null, reader.LineNumber, reader.LinePosition);
            }

            if (clsid != _titleClsid)
            {
                string strErr = LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLClsidWrong", Name);
                throw new SLXmlException(TitleLog, strErr, null, reader.LineNumber, reader.LinePosition);
            }

            // Without getInfo the method only validates the CLSID and returns the zero defaults.
            if (getInfo != true)
                return;

            // Stops at the first FileName child: other named nodes hit continue, and the break at
            // the end runs only after a FileName node is handled. Failures while reading the file
            // name or asking the runtime are stored in hr and errorMsg instead of being thrown. A
            // non-COM failure gets the fixed code used below.
            int curDepth = reader.Depth;
            while (reader.Read() && reader.Depth != curDepth)
            {
                try
                {
                    if (reader.Name == string.Empty)
                        continue;

                    string propName = XmlConvert.DecodeName(reader.Name);
                    if (propName != strTaskNode)
                        continue;

                    bool skipped = false;
                    string fileName = TitleProperties.TitlePropertySpecFileName.ReadTask(reader, out skipped);

                    try
                    {
                        IRunTime.GetTaskInfo(fileName, out loop, out duration);
                    }
                    catch (ExternalException ex)
                    {
                        hr = ex.ErrorCode;
                        errorMsg = ex.Message;
                    }
                }
                catch (ExternalException ex)
                {
                    hr = ex.ErrorCode;
                    errorMsg = ex.Message;
                }
                catch (Exception ex)
                {
                    hr = unchecked((int)0x80004005);
                    errorMsg = ex.Message;
                }
                break;
            }
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer calls Dispose(false).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only when disposing is true does it touch other managed state: the region's z-order
        /// entry, the property specs and IRunTime.Uninit. The COM reference is released in both
        /// paths. Because disposed is checked first, a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (Design != null)
                    {
                        int zOrder = Design.zOrder;
                        if (zOrder != 0)
                            ZOrderCollection.Remove(zOrder);
                    }

                    _properties.Properties.Clear();
                    IRunTime.Uninit();
                }

                // Release unmanaged object
                _iRunTime = null;
                _design = null;
                _iCommonAlpha = null;
                if (_titleComObject != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(_titleComObject)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_titleComObject);
                }
                _titleComObject = null;
            }
            disposed = true;
        }

        ~TitleRegionBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// The CLSID is recorded before creation is attempted. After the try block come the screen
        /// size, the property specs and the z-order base, and those steps run only when creation
        /// succeeded.
        /// </summary>
        protected void CreateIDesign(Guid clsid, Size screenSize)
        {
            _titleClsid = clsid;

            try
            {
                _titleComObject = ComRegistry.ClassRegistry.CreateInstance(_titleClsid);

                // A component without the design interface is released and replaced by an external
                // wrapper object. The wrapper is initialized with the original CLSID and then
                // serves every interface below.
                if (!(_titleComObject is ISLTMTitleDesign))
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(_titleComObject)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_titleComObject);
                    _titleComObject = ComRegistry.ClassRegistry.CreateInstance(TitleProjectBase.CLSID_ExternalWrapper);

                    ISLTMTitleWrapper wrapper = (ISLTMTitleWrapper)_titleComObject;

                    tagSIZE contSize;
                    // The container size given to Init is the parent's grid size. The screen size
                    // is sent separately afterwards, as TargetSize.
                    contSize.cx = ParentBase.GridSize.Width;
                    contSize.cy = ParentBase.GridSize.Height;
                    wrapper.Init(contSize, this, _designMode ? 1 : 0, ref clsid);

                    wrapper = null;

                    _design = (ISLTMTitleDesign)_titleComObject;

                }
                else
                {
                    _design = (ISLTMTitleDesign)_titleComObject;

                    tagSIZE contSize;
                    contSize.cx = ParentBase.GridSize.Width;
                    contSize.cy = ParentBase.GridSize.Height;

                    Design.Init(contSize, this, _designMode ? 1 : 0);
                }

                // These casts throw if the object lacks the runtime or alpha interface, which
                // sends creation into the cleanup handlers below.
                _iRunTime = (ISLTMTitleRunTime2)_titleComObject;
                _iCommonAlpha = (IPritaRoAlpha)_titleComObject;

                // Logging is optional: a component without ISLTMTitleLog simply gets no log
                // object.
                ISLTMTitleLog logObj = _titleComObject as ISLTMTitleLog;
                if (logObj != null)
                {
                    logObj.SetLogObject(TitleLog.ISLLogging);
                                
                }
            }
            catch (COMException ex)
            {
                // Both handlers clear every interface field and release the COM object, then wrap
                // the error in SLExceptionCreateRegion, so a failed creation leaves no component
                // reachable from this region.
                _iRunTime = null;
                _design = null;
                _iCommonAlpha = null;
                if (_titleComObject != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(_titleComObject)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_titleComObject);
                }
                _titleComObject = null;

                throw new SLExceptionCreateRegion(TitleLog, ex.Message, ex);
            }
            catch (Exception ex)
            {
                _iRunTime = null;
                _design = null;
                _iCommonAlpha = null;
                if (_titleComObject != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(_titleComObject)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_titleComObject);
                }
                _titleComObject = null;

                throw new SLExceptionCreateRegion(TitleLog, ex.Message, ex);
            }

            SetScreenSize(screenSize);

            // Specs are appended for indexes 0 to PropertyCount-1 in order, so in a fresh bag
            // position i matches the component's property i.
            int count = Design.PropertyCount;
            for (int i = 0; i < count; i++)
            {
                SLTMPropertyInfo prop_info;
                prop_info = Design.GetPropertyInfo(i);


                TitleProperties.TitlePropertySpec spec;
                spec = TitleProperties.TitlePropertySpec.Create(this, prop_info);

                _properties.Properties.Add(spec);
            }

            // Gives the component the parent's z-order base, the same value Init adds to automatic
            // z-orders.
            Design.zOrderBase = ParentBase.ZOrderBaseReal;

        }

        #region Virtual  Methods

        /// <summary>
        /// Writes the Description as an XML comment, then one region element with CLSID, visible
        /// and name attributes and a child for every spec that is not read-only.
        /// DeserializeProperties reads this shape back, and saveTaskOnly is handed to each spec
        /// unchanged.
        /// </summary>
        public virtual void Save(XmlWriter xmlWr, bool saveTaskOnly)
        {
            xmlWr.WriteComment(Design.Description);

            xmlWr.WriteStartElement(strRootNode);

            xmlWr.WriteAttributeString(strClsidXMLAttr, _titleClsid.ToString());
            xmlWr.WriteAttributeString(strVisibleXMLAttr, XmlConvert.ToString(Visible));
            xmlWr.WriteAttributeString(strNameXMLAttr, Name);

            foreach(TitleProperties.TitlePropertySpec spec in PropertyBag.Properties)
            {
                if (spec.ReadOnly == false)
                    spec.Serialize(xmlWr, saveTaskOnly);
            }

            xmlWr.WriteEndElement();
        }
        #endregion
    
        #region Virtual Rotines

        /// <summary>
        /// Falls back to defAlignX by defAlignY when the region has no parent.
        /// </summary>
        public Size GridSize
        {
            get
            {
                if (_parent != null)
                    return ParentBase.GridSize;

                return new Size(defAlignX, defAlignY);
            }
        }
        /// <summary>
        /// Setting a name first makes it unique among the parent's regions, then asks the parent to
        /// reset its names.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return Design.name;
            }
            set
            {
                Design.name = GetUniqueName(value);
      
                ParentBase.ResetNames();
            }
        }

        /// <summary>
        /// The component stores edges, and the getter turns right and bottom into width and height:
        /// left 10, right 50 gives width 40. In this setter and in the Location and Size setters,
        /// an ArgumentException from the component is swallowed, so a rejected value raises nothing
        /// to the caller.
        /// </summary>
        public virtual Rectangle Rect
        {
            get
            {
                tagRECT rc = Design.Rect;

                return new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
            }
            set
            {
                tagRECT rc = new tagRECT();

                rc.left = value.X;
                rc.top = value.Y;
                rc.right = value.Right;
                rc.bottom = value.Bottom;

                try
                {
                    Design.Rect = rc;
                }
                catch (ArgumentException) { }
            }
        }

        public virtual Point Location
        {
            get
            {
                tagPOINT pt = Design.Location;
                return new Point(pt.x, pt.y);
            }
            set
            {
                tagPOINT pt = new tagPOINT();

                pt.x = value.X;
                pt.y = value.Y;
                try
                {
                    Design.Location = pt;
                }
                catch (ArgumentException) { }
            }
        }


        public virtual Size Size
        {
            get
            {
                tagSIZE sz = Design.Size;

                return new Size(sz.cx, sz.cy);
            }
            set
            {
                tagSIZE sz = new tagSIZE();

                sz.cx = value.Width;
                sz.cy = value.Height;
                try
                {
                    Design.Size = sz;
                }
                catch (ArgumentException) { }
            }
        }

        /// <summary>
        /// Only when the component has AlignToGrid set, snaps val to the nearest multiple of align,
        /// with halves rounding away from zero; otherwise val comes back unchanged. With align 16:
        /// 23 gives (23+8)/16*16 = 16, 24 gives 32, and -25 gives (-25-8)/16*16 = -32, since
        /// integer division truncates toward zero. align must not be 0.
        /// </summary>
        protected int round(int val, int align)
        {
            int tmp = val;
            if (this.Design != null && this.Design.AlignToGrid != 0)
                tmp = (val + Math.Sign(val) * align / 2) / align * align;

            return tmp;
        }
        #endregion

        #region Misc Rotines
        protected bool IsUniqueName(string name)
        {
            return ParentBase.IsUniqueName(name, this);
        }

        /// <summary>
        /// Repeats until the parent reports the name unique. A numeric suffix after the last
        /// underscore is incremented, so Title_0 becomes Title_1, and a name without an underscore
        /// gets _0, so Title becomes Title_0. If the text after the last underscore is not a number
        /// or is empty, int.Parse throws before the suffix is removed, so _0 goes onto the whole
        /// name: My_Text becomes My_Text_0.
        /// </summary>
        public string GetUniqueName(string name)
        {
            while (IsUniqueName(name) == false)
            {
                int number = 0;

                int i = name.LastIndexOf('_');
                if (i != -1)
                {
                    try
                    {
                        number = int.Parse(name.Substring(i + 1, name.Length - i - 1));
                        ++number;
                        name = name.Remove(i, name.Length - i);
                    }
                    catch
                    {
                        number = 0;
                    }
                }
                name += "_" + number.ToString();
            }
            return name;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        /// <summary>
        /// Reloads whatever task name the runtime currently reports.
        /// </summary>
        internal void ReloadTask()
        {
            LoadTask(IRunTime.TaskName);
        }
        /// <summary>
        /// On failure the user is asked through WarningBox, and Yes returns normally with the
        /// runtime in its current state. Any other answer tries to load an empty task, ignoring
        /// that attempt's own errors, and then throws ProcessedException.
        /// </summary>
        internal void LoadTask(string task)
        {
            try
            {
                IRunTime.LoadTask(task);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name))
                {
                    //load empty task to set System defaults - ignore COM exceptions
                    try { IRunTime.LoadTask(""); } catch { }
                    throw new ProcessedException(ex);
                }
            }
            catch (Exception ex)
            {
                if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show(ex, Design.name, WarningBox.MessageType.Warning))
                {
                    //load empty task to set System defaults - ignore COM exceptions
                    try { IRunTime.LoadTask(""); } catch { } 
                    throw new ProcessedException(ex);
                }
            }
        }

        #region Region Regions

        /// <summary>
        /// Empty here; these are virtual so a subclass can supply behaviour.
        /// </summary>
        public virtual void BuildClipRects()
        {
        }

        public virtual bool Contains(Point pt)
        {
            return Rect.Contains(pt);
        }

        /// <summary>
        /// True when any region in the collection contains the point, checked through each region's
        /// own, possibly overridden, Contains. An empty collection gives false.
        /// </summary>
        public static bool Contains(TitleRegionsCollection regions, Point pt)
        {
            foreach (TitleRegionBase reg in regions)
            {
                if (reg.Contains(pt))
                    return true;
            }

            return false;
        }

        public virtual void Invalidate()
        {
        }

        public virtual void InvalidateAll()
        {
        }
        #endregion

        #region ISLTMTitleCallback
        /// <summary>
        /// Sends the screen size to the component as its target size. CreateIDesign calls this
        /// right after the component is created.
        /// </summary>
        public void SetScreenSize(Size screenSize)
        {
            tagSIZE sz = new tagSIZE();
            sz.cx = screenSize.Width;
            sz.cy = screenSize.Height;

            Design.TargetSize = sz;
        }

        /// <summary>
        /// The explicit COM callback entry points forward to public virtual handlers, which do
        /// nothing in this class.
        /// </summary>
        void ISLTMTitleCallback.OnPropertyValueChanged(int index)
        {
            OnPropertyValueChanged(index);

        }

        void ISLTMTitleCallback.OnPropertyInfoChanged(int index)
        {
            OnPropertyInfoChanged(index);
        }

        public virtual void OnPropertyValueChanged(int index)
        {
        }

        public virtual void OnPropertyInfoChanged(int index)
        {
        }
        #endregion

        #region ISLTMTitleCallbackStatus
        // status event
        void ISLTMTitleCallbackStatus.OnStatusChanged(SLTMRunTimeStatus oldStatus, SLTMRunTimeStatus newStatus)
        {
            OnStatusChanged(oldStatus, newStatus);
        }

        void ISLTMTitleCallbackStatus.OnStopTimeChanged(int newStopTime)
        {
            OnStopTimeChanged(newStopTime);
        }

        public delegate void StatusChangedHandle(StatusChangedEventArgs e);
        public delegate void StopTimeChangedHandle(StopTimeChangedEventArgs e);
        public class StatusChangedEventArgs: EventArgs
        {
            private TitleRegionBase _region;
            private SLTMRunTimeStatus _oldStatus;
            private  SLTMRunTimeStatus _newStatus;

            public TitleRegionBase region
            {
                get { return _region; }
            }

            public SLTMRunTimeStatus OldStatus
            {
                get { return _oldStatus; }
            }

            public SLTMRunTimeStatus NewStatus
            {
                get { return _newStatus; }
            }

            public StatusChangedEventArgs(TitleRegionBase region, SLTMRunTimeStatus oldStatus, SLTMRunTimeStatus newStatus)
            {
                _region = region;
                _oldStatus = oldStatus;
                _newStatus = newStatus;
            }
        }

        public class StopTimeChangedEventArgs : EventArgs
        {
            private TitleRegionBase _region;
            private int _newStopTime;

            public TitleRegionBase region
            {
                get { return _region; }
            }

            public int NewStopTime
            {
                get { return _newStopTime; }
            }

            public StopTimeChangedEventArgs(TitleRegionBase region, int newStopTime)
            {
                _region = region;
                _newStopTime = newStopTime;
            }
        }

        /// <summary>
        /// Backing delegate for the event below. The custom add and remove accessors are
        /// Synchronized, so on an instance they lock on this region while changing subscriptions.
        /// </summary>
        private StatusChangedHandle StatusChangedMethodCall;
        public event StatusChangedHandle StatusChangedEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                StatusChangedMethodCall += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                StatusChangedMethodCall -= value;
            }

        }

        private StopTimeChangedHandle StopTimeChangedMethodCall;
        public event StopTimeChangedHandle StopTimeChangedEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                StopTimeChangedMethodCall += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                StopTimeChangedMethodCall -= value;
            }

        }

        /// <summary>
        /// Each subscriber is started separately with BeginInvoke and its own event args, so the
        /// COM status callback returns without waiting for any handler.
        /// </summary>
        public virtual void OnStatusChanged(SLTMRunTimeStatus oldStatus, SLTMRunTimeStatus newStatus)
        {
            if (StatusChangedMethodCall != null)
            {  
                foreach (StatusChangedHandle handler in StatusChangedMethodCall.GetInvocationList())
                    handler.BeginInvoke(new StatusChangedEventArgs(this, oldStatus, newStatus), null, null);
            }
        }

        public virtual void OnStopTimeChanged(int newStopTime)
        {
            if (StopTimeChangedMethodCall != null)
            {  
                foreach (StopTimeChangedHandle handler in StopTimeChangedMethodCall.GetInvocationList())
                    handler.BeginInvoke(new StopTimeChangedEventArgs(this, newStopTime), null, null);
            }
        }
        #endregion

        /// <summary>
        /// Works only when the COM object implements ISLTMTitleChiefElement. Otherwise the getter
        /// returns false and the setter does nothing, and the flag travels to the component as 1 or
        /// 0.
        /// </summary>
        public bool IsChief
        {
            get
            {
                ISLTMTitleChiefElement iChiefElement = _titleComObject as ISLTMTitleChiefElement;
                if (iChiefElement != null)
                    return iChiefElement.IsChief != 0;
                return false;
            }
            set
            {
                ISLTMTitleChiefElement iChiefElement = _titleComObject as ISLTMTitleChiefElement;
                if (iChiefElement != null)
                    iChiefElement.IsChief = value?1:0;
            }
        }

        #region Logging
        public TitleLog TitleLog
        {
            get { return _titleLog; }
        }

        protected void SetLogObjectInternal(object iUnknown, string name) 
        {
            TitleLog.SetLogObject(iUnknown, name);
        }

        /// <summary>
        /// Logs under the region's current Name, whereas SetLogObjectInternal takes the name
        /// explicitly. The logging object is forwarded to the component when its runtime interface
        /// also implements ISLTMTitleLog.
        /// </summary>
        public void SetLogObject(object iUnknown)
        {
            TitleLog.SetLogObject(iUnknown, Name);

            ISLTMTitleLog logObj = IRunTime as ISLTMTitleLog;
            if (logObj != null)
            {
                logObj.SetLogObject(TitleLog.ISLLogging);
                                
            }
        }

        protected void ClearLogObjectInternal()
        {
            TitleLog.ClearLogObject();
        }
        #endregion

    }

    #region Exceptions
    /// <summary>
    /// When a log is given, writes the formatted Message, which includes the parameter name and
    /// value, to it as a warning on construction.
    /// </summary>
    public class SLArgumentOutOfRangeException : System.ArgumentOutOfRangeException
    {
        public SLArgumentOutOfRangeException(TitleLog titleLog, string paramName, object actualValue, string message)
            : base(paramName, actualValue, message)
        {
            if (titleLog != null)
            {
                titleLog.TraceWarning(Message);
            }
        }
    }

    /// <summary>
    /// Both constructors trace the resulting Message as an error when a log is given.
    /// </summary>
    public class SLArgumentException : System.ArgumentException
    {
        public SLArgumentException(TitleLog titleLog, string message)
            : base(message)
        {
            if (titleLog != null)
            {
                titleLog.TraceError(Message);
            }
        }
        public SLArgumentException(TitleLog titleLog, string message, string paramName)
            : base(message, paramName)
        {
            if (titleLog != null)
            {
                titleLog.TraceError(Message);
            }
        }
    }

    #endregion

    /// <summary>
    /// A static-only helper that shows load errors and warnings; the private constructor prevents
    /// instances.
    /// </summary>
    public class WarningBox
    {
        public const int HWarningResult = unchecked((int)0x80042000);
        const int maxLines = 50;

        private WarningBox()
        {
        }

        /// <summary>
        /// An ExternalException whose ErrorCode equals HWarningResult is shown as a warning with
        /// Yes/No; any other is shown as an error with only OK. Callers treat OK as a refusal
        /// because they continue only on Yes.
        /// </summary>
        public static DialogResult Show(ExternalException ex, string name)
        {
            if (ex.ErrorCode == HWarningResult)
                return InternalShow(ex, name, MessageType.Warning, 2);

            return InternalShow(ex, name, MessageType.Error, 2);
        }

        public static DialogResult Show(Exception ex, string name, MessageType type)
        {
            return InternalShow(ex, name, type, 2);
        }

        /// <summary>Set by the host (ISLTMWarnings): no box is shown; a warning answers IgnoreWarning, an error refuses.</summary>
        public static bool Suppress;
        public static bool IgnoreWarning;

        protected static DialogResult InternalShow(Exception ex, string name, MessageType type, int stackLevel)
        {
            if (Suppress)
                return type == MessageType.Error ? DialogResult.OK : (IgnoreWarning ? DialogResult.Yes : DialogResult.No);

            // Starts from the error layout: OK button, error icon and PropertyLoadError text. The
            // switch then changes text, buttons and icon per type, and IgnoreError keeps the error
            // icon but offers Yes/No.
            string captionIDString = LocalizationManager.Inst.Format(typeof(WarningBox), "PropertyLoadErrorCaption", name);
            string msgIDString = "PropertyLoadError";
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Error;

            switch (type)
            {
                case MessageType.Warning:
                    msgIDString = "PropertyLoadWarning";
                    buttons = MessageBoxButtons.YesNo;
                    icon = MessageBoxIcon.Question;
                    break;
                case MessageType.Error:
                    break;
                case MessageType.WarningCreation:
                    msgIDString = "CreatingRegionError";
                    buttons = MessageBoxButtons.YesNo;
                    icon = MessageBoxIcon.Question;
                    break;
                case MessageType.IgnoreError:
                    msgIDString = "IgnoreError";
                    buttons = MessageBoxButtons.YesNo;
                    break;
                default:
                    break;
            }

            string str = ex.Message;

            // Splits on each newline character separately, drops empty pieces and keeps at most
            // 50. When the limit is reached, the fiftieth piece, which holds the unsplit rest,
            // becomes "...", so the box shows at most 49 lines of the message.
            string[] s = str.Split(Environment.NewLine.ToCharArray(), maxLines, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length == maxLines)
            {
                s[49] = "...";
                str = string.Join(Environment.NewLine, s);
            }

             // The localized template gets the newline and the possibly shortened message as its
             // arguments.
             str = LocalizationManager.Inst.Format(typeof(WarningBox), msgIDString, Environment.NewLine, str);
         
              return MessageBox.Show(str, captionIDString, buttons, icon);
        }

        /// <summary>
        /// Selects text, buttons and icon in InternalShow; only Error offers no Yes answer.
        /// </summary>
        public enum MessageType
        {
            Warning,
            Error,
            WarningCreation,
            IgnoreError
        }
    }

}
