using System.Collections.Generic;
using System.ComponentModel;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.Scripting
{
    /// <summary>
    /// The script's own properties in the property grid: its global variables that hold a string, a number or
    /// a boolean. A value set here goes to the running script and is saved with the project.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ScriptPropertyBag : PropertyBag
    {
        private readonly TitleObjectBase _owner;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public ScriptPropertyBag(TitleObjectBase owner)
        {
            _owner = owner;
        }

        internal void Fill(IDictionary<string, object> values)
        {
            Properties.Clear();
            Values.Clear();
            foreach (KeyValuePair<string, object> value in values)
            {
                Values[value.Key] = value.Value;
                Properties.Add(new PropertySpec(value.Key, value.Key, value.Value.GetType(), "Script", null, value.Value, null, null));
            }
        }

        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            object value;
            Values.TryGetValue(e.Property.Name, out value);
            e.Value = value;
        }

        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            Values[e.Property.Name] = e.Value;
            _owner.SetScriptProperty(e.Property.Name, e.Value);
        }

        public override string ToString()
        {
            return "";
        }
    }
}
