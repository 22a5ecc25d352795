// Members of the model that only the title editor (007) calls.
namespace PritaRo
{
    public abstract partial class TitleObjectBase
    {
        /// <summary>Regions of this object between BeginInit and EndInit; the editor redraws at 0.</summary>
        public int InitState { get; internal set; }

        /// <summary>The plug-in licence this object's elements need, shown when the project opens; none when empty.</summary>
        public string LicensePluginName { get; set; }

        public bool IsEmpty()
        {
            return Items.Count == 0;
        }
    }

    public partial class TitleRegionBase
    {
        /// <summary>Brackets a change of several of the element's properties.</summary>
        public void BeginInit()
        {
            ParentBase.InitState++;
            Design.BeginInit();
        }

        public void EndInit()
        {
            try
            {
                Design.EndInit();
            }
            finally
            {
                ParentBase.InitState--;
            }
        }
    }
}
