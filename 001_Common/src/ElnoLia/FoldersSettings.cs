/*
 * Keeps the list of watched folders as settings elements and runs a scan-and-change pass over
 * each. Each FolderSettings holds a Path and a Recursive attribute plus a DirSnap whose Name is
 * that path. FoldersSettings.Check goes through the folders in list order, and every call may set
 * the shared changed flag. SaveSnap and LoadSnap write and read all snapshots in one binary file,
 * one after another in list order. A snapshot file therefore only lines up with the folder list it
 * was written from.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.ComponentModel;
using System.Xml.Linq;
using Common;

namespace ElnoLia
{
    public class FolderSettings : Elem, INotifyPropertyChanged
    {
        public AttrString Path;
        public AttrBool Recursive;

        private PropertyChangedEventHandler PropertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged 
        {
            add    { PropertyChangedHandler += value; }
            remove { PropertyChangedHandler -= value; }
        }

        public static TransString Yes = "Yes";
        public static XName FName = "Folder";


        public DirSnap TopDir;
        
        /// <summary>
        /// ElemCollection's new() constraint uses this parameterless form when it rebuilds folders
        /// from XML. The element starts with no parent and the name Folder, and SetParent attaches
        /// it later.
        /// </summary>
        public FolderSettings() : base(null, FName)
        {
            Path = new AttrString(this, "Path", "");
            Recursive = new AttrBool(this, "Recursive", false);
            TopDir = new DirSnap();
        }        

        public FolderSettings(string path, bool recursive) : this()
        {
            Path.Val = path;
            Recursive.Val = recursive;
            TopDir.Name = path;
        }
        
        public string ShowPath { get { return Path.Value; } }
        public string ShowRecursive { get { return Recursive.Val ? Yes.Translation : ""; } }

        public void Update()
        {
            // An empty property name tells WPF bindings that every property, ShowPath and
            // ShowRecursive included, may have changed.
            if (PropertyChangedHandler != null)
                PropertyChangedHandler(this, new PropertyChangedEventArgs(""));
        }

        public void Check(int[] types, int type, ref bool changed)
        {
            // A failure, such as an invalid path, is only logged. One folder's error therefore
            // does not stop FoldersSettings.Check from going on to the next folder.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Val);

                TopDir.Check(dir, Recursive.Val, ref changed);

                // Name is set to the current Path right before Change, whatever Check or a loaded
                // snapshot left in it.
                TopDir.Name = Path.Val;
                TopDir.Change("", types, type, Recursive.Val, ref changed);
            }
            catch (Exception ex)
            {
                DefaultLog.Write(ex.Message);
            }
        }
    }

    public class FoldersSettings : ElemCollection<FolderSettings>
    {
        public FoldersSettings(Elem parent, XName name) 
            : base(parent, name)
        {}

        static TransString mScanning = "Start scanning";

        public void Update()
        {
            for (int i = 0; i < Elements.Count; i++)
                this[i].Update();
        }

        public void Check(int[] types, int type, ref bool changed)
        {
            for (int i = 0; i < Elements.Count; i++)
                this[i].Check(types, type, ref changed);
        }

        public void SaveSnap(string name)
        {
            try
            {
                FileStream fs = File.Create(name);
                BinaryWriter bw = new BinaryWriter(fs);
                for (int i = 0; i < Elements.Count; i++)
                {
                    this[i].TopDir.Name = this[i].Path.Val;
                    this[i].TopDir.Write(bw);
                }
                bw.Close();
            }
            catch (Exception ex)
            {
                DefaultLog.Write(ex.Message);
            }
        }

        public void LoadSnap(string name)
        {
            // With no snapshot file yet, every folder keeps the snapshot it was constructed with.
            if (!File.Exists(name))
                return;
            try
            {
                FileStream fs = File.OpenRead(name);
                BinaryReader br = new BinaryReader(fs);
                for (int i = 0; i < Elements.Count; i++)
                    this[i].TopDir.Read(br, false);
                br.Close();
            }
            catch (Exception ex)
            {
                DefaultLog.Write(ex.Message);
            }
        }
    }
}
