using System;
using System.Runtime.InteropServices;
using ExtendedInterface.Localization;
using LogotypeLib;
using SLTitleHelperLib;
using SLTOOLKITLib;

namespace PritaRo
{
    /// <summary>
    /// Connection to the output of a title object (its script hooks: TitleObjectBase.Scripting.cs).
    /// </summary>
    public abstract partial class TitleObjectBase
    {
        /// <summary>
        /// Connects the regions to the output. The title target's size must be the object's.
        /// </summary>
        public virtual void SetTitlingEngine(object iTitleServerTarget, ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder, string initCompletedEventName)
        {
            CTargetParams param = iTitleTarget.GetTargetParams();
            if (param.m_DX != DX || param.m_DY != DY)
                throw new ExternalException(LocalizationManager.Inst.Format(typeof(TitleProjectBase), "InvalidTargetParam",
                    Environment.NewLine, DX, DY, param.m_DX, param.m_DY));
            InitRegions(iTitleServerTarget, iResourceHolder);
        }

        /// <summary>Writes regions of no title object (e.g. a selection for the clipboard).</summary>
        public static void Serialize(System.Xml.XmlWriter xmlWr, TitleRegionsCollection regions)
        {
            Serialize(xmlWr, regions, null, 0, false);
        }

        public virtual void DisposeTitlingEngine(bool disposing)
        {
            UninitRegions(disposing);
        }
    }
}
