using System;
using System.Drawing;
using PritaRo.Scripting;
using PritaRo.TitleProperties;

namespace PritaRo
{
    /// <summary>
    /// The members of a region that the runtime, the editor and the property specs call besides its
    /// element, geometry and load/save.
    /// </summary>
    public partial class TitleRegionBase
    {
        private TitleElementWrapper _scriptWrapper;

        /// <summary>The title element (COM object) of this region.</summary>
        public object TitleComObject
        {
            get { return _titleComObject; }
        }

        /// <summary>The element as scripts and the host's element enumeration see it.</summary>
        public TitleElementWrapper ScriptWrapper
        {
            get
            {
                if (_scriptWrapper == null)
                    _scriptWrapper = new TitleElementWrapper(this);
                return _scriptWrapper;
            }
        }

        public double FrameRate
        {
            get { return ParentBase.FrameRate; }
        }

        /// <summary>Loads the element's own task (a file of the element's file mask).</summary>
        public void InternalLoadTask(string task)
        {
            LoadTask(task);
        }

        /// <summary>Creates the spec of property <paramref name="index"/> again after the element changed its description.</summary>
        protected void ReloadPropertyInfo(int index, bool withSubProperties)
        {
            if (index >= PropertyBag.Properties.Count)
                return;
            TitlePropertySpec spec = TitlePropertySpec.Create(this, Design.GetPropertyInfo(index), withSubProperties);
            TitlePropertySpec old = (TitlePropertySpec)PropertyBag.Properties[index];
            old.ClearSubProperties();
            PropertyBag.Properties[index] = spec;
            spec.LoadSubProperties(old.SubPropertyBag);
        }

        /// <summary>The region that contains this one: regions of a title object are not nested.</summary>
        public virtual TitleRegionBase Parent
        {
            get { return null; }
        }

        public virtual Rectangle Rectangle
        {
            get { return Rect; }
            set { Rect = value; }
        }

        public virtual Rectangle ClipRect
        {
            get { return Rect; }
        }

        /// <summary>Turns the preview off until the returned object is disposed.</summary>
        public IDisposable TempPreviewOff
        {
            get { return new PreviewOff(this); }
        }

        private class PreviewOff : IDisposable
        {
            readonly TitleRegionBase _region;
            readonly bool _preview;

            public PreviewOff(TitleRegionBase region)
            {
                _region = region;
                _preview = region.Preview;
                region.Preview = false;
            }

            public void Dispose()
            {
                _region.Preview = _preview;
            }
        }
    }
}
