using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BririNix.ScriptWizard
{
    /// <summary>A script to start from: its first two comment lines are its name and description.</summary>
    public class ScriptTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
    }

    /// <summary>The script templates that come with the wizard (the .js resources of this assembly).</summary>
    public class ScriptTemplates
    {
        public ScriptTemplates()
        {
            Items = new List<ScriptTemplate>();
            Assembly assembly = typeof(ScriptTemplates).Assembly;
            string[] names = assembly.GetManifestResourceNames();
            System.Array.Sort(names);
            foreach (string name in names)
            {
                if (!name.EndsWith(".js"))
                    continue;
                using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    string source = reader.ReadToEnd();
                    string[] lines = source.Split('\n');
                    Items.Add(new ScriptTemplate { Name = lines[0].TrimStart('/', ' ').Trim(),
                        Description = lines[1].TrimStart('/', ' ').Trim(), Source = source });
                }
            }
        }

        public List<ScriptTemplate> Items { get; private set; }
    }
}
