using System;
using System.Globalization;
using System.IO;
using LogotypeLib;
using SLTitleHelperLib;
using SLTOOLKITLib;

namespace PritaRo
{
	/// <summary>
	/// The project members that the runtime (its host's settings) and the editor call besides load, save and
	/// z-order: resource culture, reload, a z-order base for the whole project, software ID, script trace,
	/// audio, and the installed title element classes.
	/// </summary>
	public abstract partial class TitleProjectBase
	{
		/// <summary>The culture of PritaRo's messages.</summary>
		public virtual CultureInfo ResourceCulture
		{
			set { LocStringsResource.Culture = value; }
		}

		/// <summary>Makes a disposed or used project ready to load again.</summary>
		public virtual void ReInit()
		{
			Clear();
			if (disposed)
			{
				disposed = false;
				GC.ReRegisterForFinalize(this);
			}
		}

		/// <summary>The z-order from which the objects' automatic z-orders count.</summary>
		public virtual int ZOrderBase { get; set; }

		public virtual void LoadFromStream(Stream stream, int zOrderBase)
		{
			ZOrderBase = zOrderBase;
			LoadFromStream(stream);
		}

		/// <summary>Whether the output accepts the software ID; refused unless a derived project asks its board.</summary>
		public virtual bool CheckSoftwareIDInternal(int id)
		{
			return false;
		}

		public uint SoftwareID { get; set; }

		public virtual bool DebugScript { get; set; }

		private double _volume = 1.0;

		public double Volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		public bool Mute { get; set; }

		/// <summary>Whether the output is interlaced; the editor keeps it in its settings.</summary>
		public virtual bool Interlaced { get; set; }

		/// <summary>True in the editor, false in the runtime.</summary>
		public virtual bool IsDesignMode
		{
			get { return false; }
		}

		private int _zOrderIncrement = MaxZOrderDif;

		/// <summary>The step between automatically assigned object z-orders.</summary>
		public virtual int ZOrderIncrement
		{
			get { return _zOrderIncrement; }
			set { _zOrderIncrement = value; }
		}

		/// <summary>Sets the screen size and frame rate again from the standard.</summary>
		public virtual void RefreshFrameRate()
		{
			Standard = Standard;
		}

		/// <summary>Brackets a load or save of many objects; the editor holds its tree meanwhile.</summary>
		public virtual void BeginSerialize()
		{
			Serializing = true;
		}

		public virtual void EndSerialize()
		{
			Serializing = false;
		}

		/// <summary>True between BeginSerialize and EndSerialize (the editor skips redraws meanwhile).</summary>
		public bool Serializing { get; private set; }

		/// <summary>Connects every object to the output: the title target's size must be the project's.</summary>
		public virtual void SetTitlingEngine(object iTitleServerTarget, ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
		{
			Init(iTitleTarget, iResourceHolder);
			foreach (TitleObjectBase titleObject in Items)
				titleObject.SetTitlingEngine(iTitleServerTarget, iTitleTarget, iResourceHolder, null);
		}

		/// <summary>A title element class: the element's CLSID, and the CLSID of the wrapper it needs (or empty).</summary>
		public class ElementClsid
		{
			public readonly Guid _element;
			public readonly Guid _wrapper;

			public ElementClsid(Guid element, Guid wrapper)
			{
				_element = element;
				_wrapper = wrapper;
			}
		}

		/// <summary>The title element classes installed: those registered with the design interface.</summary>
		public static ElementClsid[] ElementsClsids
		{
			get
			{
				Guid[] clsids = ComRegistry.ClassRegistry.Implementing(typeof(ISLTMTitleDesign));
				return Array.ConvertAll(clsids, clsid => new ElementClsid(clsid, Guid.Empty));
			}
		}
	}

	public partial class TitleLog
	{
		public void PutEntry(EntryType type, string msg)
		{
			PutEntry(type, msg, null);
		}

		public void PutEntry(EntryType type, string msg, Exception ex)
		{
			if (ex != null)
				msg += Environment.NewLine + ex.Message;
			switch (type)
			{
				case EntryType.Error: TraceError(msg); break;
				case EntryType.Warning: TraceWarning(msg); break;
				default: TraceState(msg); break;
			}
		}
	}
}
