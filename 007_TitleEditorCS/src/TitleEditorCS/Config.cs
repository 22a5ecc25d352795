/*
 * Holds the editor's user settings as one XML-serialized object reached through the lazily loaded
 * Instance singleton. On first access, Instance reads the newest config.xml for the current major
 * version, searching the registry-configured folder, then the common application data folder, then
 * the user profile. It falls back to defaults when none loads. Save always writes to the folder of
 * the current major.minor version, so older settings move forward on the next save. Construction
 * and loading bracket ProjectConfig.Instance in BeginDeserialize and EndDeserialize. Getters turn
 * stored values that are off-screen, minimized or empty into usable ones.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using DrasaNor;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TitleEditorCS
{
    /// <summary>
    /// XmlSerializer writes and reads every public read-write property unless it is marked
    /// XmlIgnore. Properties marked Browsable(false) are hidden from property grids but still
    /// saved.
    /// </summary>
    public class Config
    {
        private UILanguage _UILanguage;
        private Point _desktopLocation;
        /// <summary>
        /// Layout blobs are stored and returned unchanged; this class never interprets their bytes.
        /// </summary>
        private byte[] _dockLayoutBin;
        private byte[] _scriptIdesLayoutBin;
        private Size _mainFormSize;
        private FormWindowState _mainFormState;

        /// <summary>
        /// Registry location and value names, read from HKEY_LOCAL_MACHINE through RegistryWow64,
        /// for the settings root and the default data folder.
        /// </summary>
        internal const string slCommonRegKeyStr = @"SOFTWARE\BelnoTia\SLCommon";
        internal const string settingsDirStr = "SettingsDir";
        internal const string DefaultDirStr = "DefaultDir";

        private string _initialDirectory;
        private string _initialTemplateDirectory;
        private string _initialCertificateDirectory;
        private int _unDoCapacity;
        private int _recentCapacity;
        private string[] _recentFiles;


        /// <summary>
        /// Chooses Russian only when the current UI culture's LCID is 1049; every other culture
        /// yields English.
        /// </summary>
        private static UILanguage GetUILanguage()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            if (ci.LCID == 1049)
            {
                return UILanguage.Russian;
            }
            return UILanguage.English;
        }

        [ExtendedInterface.Localization.LocDisplayName("UILanguage", typeof(Config)),
        ExtendedInterface.Localization.LocDescription("UILanguageDescription", typeof(Config)),
        ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.Restart),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public UILanguage UILanguage
        {
            get { return _UILanguage; }
            set
            {
                // A different language discards every installed element, while setting the same
                // value keeps them. XmlSerializer also goes through this setter, so when loading,
                // the comparison is against the constructor's culture-based default.
                if (_UILanguage != value)
                {
                    _installedElements = new InstalledElement[0];
                }
                _UILanguage = value;
            }
        }

        internal static bool IsOnScreen(Point pt)
        {
            // Uses WorkingArea, so a point on a taskbar or in a gap between monitors counts as
            // off-screen.
            return Screen.AllScreens.Any(s => s.WorkingArea.Contains(pt));
        }

        [ExtendedInterface.Localization.LocDisplayName("DesktopLocation", typeof(Config)),
        ExtendedInterface.Localization.LocDescription("DesktopLocationDescription", typeof(Config)),
        ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.Version),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public Point DesktopLocation
        {
            get
            {
                // A position that is not on any current screen is replaced by (10, 10). That
                // replacement is stored, so it is also what gets saved next time.
                if (!IsOnScreen(_desktopLocation))
                {
                    _desktopLocation = new Point(10, 10);
                }

                return _desktopLocation;
            }
            set { _desktopLocation = value; }
        }

        [Browsable(false)]
        public byte[] DockLayoutBin
        {
            get { return _dockLayoutBin; }
            set { _dockLayoutBin = value; }
        }

        [Browsable(false)]
        public byte[] ScriptIdesLayoutBin
        {
            get { return _scriptIdesLayoutBin; }
            set { _scriptIdesLayoutBin = value; }
        }

        public Size MainFormSize
        {
            get { return _mainFormSize; }
            set { _mainFormSize = value; }
        }

        public FormWindowState MainFormState
        {
            get
            {
                // Minimized is never handed out or stored, so the main window is never restored
                // minimized; both accessors turn it into Normal.
                if (_mainFormState == FormWindowState.Minimized)
                {
                    _mainFormState = FormWindowState.Normal;
                }
                return _mainFormState;
            }
            set
            {
                if (value == FormWindowState.Minimized)
                {
                    _mainFormState = FormWindowState.Normal;
                }
                else
                {
                    _mainFormState = value;
                }
            }
        }

        internal String GetDefaultDataDirectory()
        {
            // CommonApplicationData\CompanyName\Data is used only when the DefaultDir registry
            // value is missing or empty.
            String defaultDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName);
            defaultDataDirectory = Path.Combine(defaultDataDirectory, "Data");

            String SLCommonDataDirRegKey = RegistryWow64.ReadRegKey(RegistryWow64.HKEY_LOCAL_MACHINE, slCommonRegKeyStr, DefaultDirStr);
            if (String.IsNullOrEmpty(SLCommonDataDirRegKey))
            {
                SLCommonDataDirRegKey = defaultDataDirectory;
            }

            // Creates the directory as a side effect, so every getter that falls back here can
            // create folders on disk.
            if (!Directory.Exists(SLCommonDataDirRegKey))
            {
                Directory.CreateDirectory(SLCommonDataDirRegKey);
            }

            return SLCommonDataDirRegKey;
        }

        [ExtendedInterface.Localization.LocDisplayName("InitialDirectory", typeof(Config)),
        ExtendedInterface.Localization.LocDescription("InitialDirectoryDescription", typeof(Config)),
        ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public String InitialDirectory
        {
            get
            {
                // Empty means unset. The default data directory is computed once and cached in the
                // field, so a later registry change is not seen until the value is cleared again.
                if (String.IsNullOrEmpty(_initialDirectory))
                {
                    _initialDirectory = GetDefaultDataDirectory();
                }
                return _initialDirectory;
            }
            set
            {
                // Null is stored as empty, so the next get falls back to the default instead of
                // returning null.
                if(value == null)
                {
                    _initialDirectory = String.Empty;
                }
                else
                {
                    _initialDirectory = value;
                }
            }
        }

        [ExtendedInterface.Localization.LocDisplayName("InitialTemplateDirectory", typeof(Config)),
        ExtendedInterface.Localization.LocDescription("InitialTemplateDirectoryDescription", typeof(Config)),
        ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public String InitialTemplateDirectory
        {
            get
            {
                // Same fallback and caching as InitialDirectory.
                if (String.IsNullOrEmpty(_initialTemplateDirectory))
                {
                    _initialTemplateDirectory = GetDefaultDataDirectory();
                }
                return _initialTemplateDirectory;
            }
            set
            {
                if (value == null)
                {
                    _initialTemplateDirectory = String.Empty;
                }
                else
                {
                    _initialTemplateDirectory = value;
                }
            }
        }

        [ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public String InitialCertificateDirectory
        {
            get
            {
                // Same fallback and caching as InitialDirectory.
                if (String.IsNullOrEmpty(_initialCertificateDirectory))
                {
                    _initialCertificateDirectory = GetDefaultDataDirectory();
                }
                return _initialCertificateDirectory;
            }
            set
            {
                if (value == null)
                {
                    _initialCertificateDirectory = String.Empty;
                }
                else
                {
                    _initialCertificateDirectory = value;
                }
            }
        }

        /// <summary>
        /// Defaults to 500, and no range is enforced here.
        /// </summary>
        [ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public int UnDoCapacity
        {
            get { return _unDoCapacity; }
            set { _unDoCapacity = value; }
        }

        /// <summary>
        /// Limit used by AddRecentFile. It defaults to 10 and is not validated.
        /// </summary>
        [ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public int RecentCapacity
		{
			get { return _recentCapacity; }
			set { _recentCapacity = value; }
		}

        /// <summary>
        /// Most recent first. It stays null until the first AddRecentFile or a loaded value,
        /// because the constructors leave it unset.
        /// </summary>
        [ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public string[] RecentFiles
		{
			get { return _recentFiles; }
			set { _recentFiles = value; }
		}

		/// <summary>
		/// Puts the file at the front and keeps the rest in their old order. It skips
		/// case-insensitive duplicates of the new path and stops once the list holds RecentCapacity
		/// entries. With capacity 3 and [a, b, c], adding b gives [b, a, c] and adding d gives [d,
		/// a, b]. The new name is always kept, even when the capacity is 0 or 1.
		/// </summary>
		public void AddRecentFile(String name)
		{
			try
			{
				// Makes the path absolute, so one file reached through different relative paths
				// matches. An invalid name throws here, and the empty catch then leaves the list
				// unchanged.
				name = System.IO.Path.GetFullPath(name);

			    ArrayList buffer = new ArrayList();
				buffer.Add(name);

				if(RecentFiles != null)
				{
					// The count check stops copying once the limit is reached, which is where the
					// oldest entries fall off.
					for (int i = 0; i < RecentFiles.Length && buffer.Count < RecentCapacity; i++)
					{
						if (!RecentFiles[i].Equals(name, StringComparison.OrdinalIgnoreCase))
						{
							buffer.Add(RecentFiles[i]);
						}
					}
				}

                String[] recentFiles = new string[buffer.Count];
				buffer.CopyTo(recentFiles);

				RecentFiles = recentFiles;
			}
			catch{}
		}

        /// <summary>
        /// Keeps at most one entry per Element GUID. An existing entry with the same GUID is
        /// dropped and the new one is appended, so a re-added element moves to the end.
        /// </summary>
        internal void AddInstalledElement(InstalledElement newElement)
        {
            // A null array, possible after a loaded or assigned value, is treated as empty.
            if (_installedElements == null)
            {
                _installedElements = new InstalledElement[] { };
            }

            List<InstalledElement> lst = new List<InstalledElement>(_installedElements);

            InstalledElement foundElement = null;
            for (int i = 0; i < lst.Count; i ++ )
            {
                if (lst[i].Element == newElement.Element)
                {
                    foundElement = lst[i];
                    break;
                }
            }
            if (foundElement != null)
            {
                lst.Remove(foundElement);
            }
            lst.Add(newElement);

            _installedElements = lst.ToArray();
        }

        /// <summary>
        /// Removes only the first entry whose Element matches. An unknown GUID leaves the contents
        /// unchanged, though the array is still replaced by a new copy.
        /// </summary>
        internal void RemoveInstalledElement(Guid clsid)
        {
            if (_installedElements == null)
            {
                _installedElements = new InstalledElement[] { };
            }

            List<InstalledElement> lst = new List<InstalledElement>(_installedElements);

            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].Element == clsid)
                {
                    lst.Remove(lst[i]);
                    break;
                }
            }
            _installedElements = lst.ToArray();
        }


        /// <summary>
        /// Changes always assign a new array and never edit in place, so arrays handed out earlier
        /// by the getter keep their old contents.
        /// </summary>
        private InstalledElement[] _installedElements;
        [ExtendedInterface.Localization.LocCategory("CommonCategoryName", typeof(Config)),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0)]
        public InstalledElement[] InstalledElements
        {
            get { return _installedElements; }
            set { _installedElements = value; }
        }


        /// <summary>
        /// Holds no data of its own: it reads and replaces the ProjectConfig singleton. Serializing
        /// Config therefore writes the project settings into the same file, and loading the file
        /// installs them through NewProjectConfig.
        /// </summary>
        [Browsable(false)]
        public ProjectConfig ProjectConfig
        {
            get { return TitleEditorCS.ProjectConfig.Instance; }
            set { TitleEditorCS.ProjectConfig.NewProjectConfig(value); }
        }

        [XmlIgnore()]
        public	static Config Instance
        {
            get
            {
                // The lock makes the first load happen once even when several threads ask at the
                // same time; after that the field is returned directly.
                lock(lockFlag)
                {
                    if(instance == null)
                    {
                        try
                        {
                            // findOld is true here, so the file read may belong to an earlier
                            // minor version or another settings folder, while Save always writes
                            // to the current version's folder.
                            using(FileStream fs = new FileStream(GetConfigName(true), FileMode.Open, FileAccess.Read))
                            {
                                instance = (Config)Serializer.Deserialize(fs);
                            }
                        }
                        catch(FileNotFoundException)
                        {
                            // A missing file is the normal first-run case and silently gives
                            // defaults. Any other failure, such as malformed XML or a path error,
                            // is reported and also gives defaults.
                            instance = new Config();
                        }
                        catch(Exception ex)
                        {
                            MessageBox.Show(ex.Message + Environment.NewLine + "Default configuration was loaded.", "Error loading Config file!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            instance = new Config();
                        }
                        finally
                        {
                            // Runs for loaded and default objects alike. It ends the deserialize
                            // phase that the constructor started, both on this object and on
                            // ProjectConfig.Instance.
                            instance.EndDeserialize();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// XmlSerializer creates objects through this constructor, so it always enters the
        /// deserialize phase, and EndDeserialize must follow, as Instance does.
        /// </summary>
        public Config()
        {
            _UILanguage = GetUILanguage();

            _desktopLocation = new Point(10, 10);
            _mainFormSize = new Size(0, 0);
            _initialDirectory = String.Empty;
            _initialTemplateDirectory = String.Empty;
            _initialCertificateDirectory = String.Empty;
            _unDoCapacity = 500;
			_recentCapacity = 10;
            _installedElements = new InstalledElement[] { };

            _developerInfo = new RenroNorCert();
            // The script certificate is given the version of the assembly that defines
            // TitleProjectBase, not this editor's version.
            _scriptInfo = new SLTitleScriptCert(typeof(PritaRo.TitleProjectBase).Assembly.GetName().Version.ToString());
            BeginDeserialize(true);
        }
        /// <summary>
        /// Same defaults as the parameterless constructor, but the caller decides whether
        /// ProjectConfig.Instance is put into the deserialize phase.
        /// </summary>
        public Config(bool deserialize)
        {
            _UILanguage = GetUILanguage();

            _desktopLocation = new Point(10, 10);
            _mainFormSize = new Size(0, 0);
            _initialDirectory = String.Empty;
            _initialTemplateDirectory = String.Empty;
            _initialCertificateDirectory = String.Empty;
            _unDoCapacity = 500;
			_recentCapacity = 10;
            _installedElements = new InstalledElement[] { };

            _developerInfo = new RenroNorCert();
            _scriptInfo = new SLTitleScriptCert(typeof(PritaRo.TitleProjectBase).Assembly.GetName().Version.ToString());
            BeginDeserialize(deserialize);
        }

        private bool _deserialize;
        /// <summary>
        /// Forwards the flag to ProjectConfig.Instance, so creating any Config also reaches the
        /// project configuration singleton.
        /// </summary>
        private void BeginDeserialize(bool deserialize)
        {
            _deserialize = deserialize;
            TitleEditorCS.ProjectConfig.Instance.BeginDeserialize(deserialize);
        }
        private void EndDeserialize()
        {
            _deserialize = false;
            TitleEditorCS.ProjectConfig.Instance.EndDeserialize();
        }

        static XmlSerializer serializer = null;
        /// <summary>
        /// Created on first use and reused for both loading and saving, since building an
        /// XmlSerializer for a type is costly.
        /// </summary>
        static XmlSerializer Serializer
        {
            get
            {
                if(serializer == null)
                {
                    serializer = new XmlSerializer(typeof(Config));
                }
                return serializer;
            }
        }
        static readonly string config_xml = "config.xml";
        /// <summary>
        /// Builds settingsDir\Major.Minor\config.xml for the executing assembly, creating the
        /// version folder even when an older file will be returned; for version 3.2 the path ends
        /// in 3.2\config.xml. With findOld, it searches the settings folder, then the common
        /// application data folder, then the user profile folder. It returns the current path when
        /// none of them holds a file.
        /// </summary>
        public static string GetConfigName(bool findOld)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            
            string settingsDir = GetSettingsDir(myAssembly);

            string cfgPath = Path.Combine(settingsDir, myAssembly.GetName().Version.Major.ToString() + "." + myAssembly.GetName().Version.Minor.ToString());
            if (!Directory.Exists(cfgPath))
            {
                Directory.CreateDirectory(cfgPath);
            }
            string configName = Path.Combine(cfgPath, config_xml);
            if (!findOld)
            {
                return configName;
            }

            string foundPath = FindOldConfig(myAssembly, settingsDir);
            if(string.IsNullOrEmpty(foundPath))
            {
                foundPath = FindOldConfig(myAssembly, GetProgramDataSettingsDir(myAssembly));
            }
            if(string.IsNullOrEmpty(foundPath))
            {
                foundPath = FindOldConfig(myAssembly, GetUserSettingsDir(myAssembly));
            }
            if(string.IsNullOrEmpty(foundPath))
            {
                foundPath = configName;
            }
            return foundPath;
        }
        private static string FindOldConfig(Assembly myAssembly, string settingsDir)
        {
            string cfgFullName = null;
            // Counts the minor version down to 0 under the same major. Version 3.2 tries 3.2, 3.1
            // and 3.0 but never a 2.x folder, and the current version's own file wins when it
            // exists.
            for (int minorVersionCount = myAssembly.GetName().Version.Minor; minorVersionCount >= 0; minorVersionCount--)
            {
                cfgFullName = Path.Combine(settingsDir, myAssembly.GetName().Version.Major.ToString() + "." + minorVersionCount);
                cfgFullName = Path.Combine(cfgFullName, config_xml);
                if (File.Exists(cfgFullName))
                {
                    return cfgFullName;
                }
            }
            return null;
        }
        private static string GetUserSettingsDir(Assembly myAssembly)
        {
            // The user's application data folder (X:\Root\Application Data on the first systems, ~/.config
            // under Mono), then company, product and assembly name.
            string result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            result = Path.Combine(result, Application.CompanyName);
            result = Path.Combine(result, Application.ProductName);
            result = Path.Combine(result, myAssembly.GetName().Name);
            return result;
        }
        private static string GetProgramDataSettingsDir(Assembly myAssembly)
        {
            // Common application data, then company, Settings and assembly name. Only the old-file
            // search uses it; nothing is saved there.
            string result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            result = Path.Combine(result, Application.CompanyName);
            result = Path.Combine(result, "Settings");
            result = Path.Combine(result, myAssembly.GetName().Name);
            return result;
        }
        private static string GetSettingsDir(Assembly myAssembly)
        {
            // A registry-configured root gets the assembly name appended. Without that value the
            // user profile location is used, and new files are then written there.
            String result = RegistryWow64.ReadRegKey(RegistryWow64.HKEY_LOCAL_MACHINE, slCommonRegKeyStr, settingsDirStr);

            if (string.IsNullOrEmpty(result))
            {
                result = GetUserSettingsDir(myAssembly);
            }
            else
            {
                result = Path.Combine(result, myAssembly.GetName().Name);
            }

            return result;
        }

        public void Save()
        {
            try
            {
                String configName = Config.GetConfigName(false);

                // Serializes to memory first, so a serialization error cannot truncate the
                // existing file; the file is opened with FileMode.Create only when bytes exist.
                MemoryStream mStream = new MemoryStream();
                // Writes the shared instance, not this object, so saving a clone stores nothing of
                // the clone until NewConfig makes it the instance.
                Serializer.Serialize(mStream, Instance);
                mStream.Flush();
                // GetBuffer returns the whole internal buffer, which can be longer than the data,
                // so only Length bytes are written.
                byte[] bytes = mStream.GetBuffer();
                if (mStream.Length > 0)
                {
                    using (FileStream fs = new FileStream(configName, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(bytes, 0, (int)mStream.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                PritaRo.Error.Show(ex, "Error saving Config file!");
            }
        }

        public static void Reload()
        {
            // Only drops the cached object; the file is read again on the next Instance access.
            instance = null;
        }
        public static Config GetClone()
        {
            // Makes a shallow copy, so arrays, layout blobs and certificate objects are shared
            // with the instance, and changing their contents affects both. It reads the field
            // directly and does not trigger a load.
            return (Config)instance.MemberwiseClone();
        }
        public static void NewConfig(Config cfg)
        {
            // Swaps the singleton without saving; Save must be called afterwards to persist it.
            instance = cfg;
        }
        #region Сертификаты и пароли
        /// <summary>
        /// Hidden from property grids but still written to the file along with ScriptInfo.
        /// </summary>
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0),
        Browsable(false)]
        public RenroNorCert DeveloperInfo
        {
            get{return _developerInfo;}
            set{_developerInfo = value;}
        }
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeProperty(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ChangeAction.None),
        ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(0),
        Browsable(false)]
        public SLTitleScriptCert ScriptInfo
        {
            get{return _scriptInfo;}
            set{_scriptInfo = value;}
        }
        #endregion
        #region Данные для приватного поля

        static object lockFlag = new object();
        static Config instance = null;
        
        private RenroNorCert _developerInfo;
        private SLTitleScriptCert _scriptInfo;
        #endregion

        public class InstalledElement
        {
            /// <summary>
            /// AddInstalledElement and RemoveInstalledElement match entries by this GUID alone.
            /// </summary>
            public Guid Element { get; set; }
            public Guid Wrapper { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// The bitmap is not serialized directly; Image_XmlSurrogate carries it as bytes in an
            /// image element.
            /// </summary>
            [XmlIgnore()]
            public Bitmap Bitmap { get; set; }

            [XmlElement("image"),
            Browsable(false),
            EditorBrowsable(EditorBrowsableState.Never)]
            public byte[] Image_XmlSurrogate
            {
                // Converts through the Bitmap's TypeConverter into encoded image bytes, and gives
                // null when no bitmap is set.
                get
                {
                    if (Bitmap != null)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(Bitmap.GetType());
                        return (byte[])converter.ConvertTo(Bitmap, typeof(byte[]));
                    }
                    return null;
                }
                set
                {
                    if (value != null)
                    {
                        // The stream is not disposed, because a Bitmap built from a stream needs
                        // that stream to stay readable for the Bitmap's lifetime.
                        Bitmap = new Bitmap(new MemoryStream(value));
                    }
                    else
                    {
                        Bitmap = null;
                    }
                }
            }

            public InstalledElement(Guid element, Guid wrapper, Bitmap bitmap, string name, string description)
            {
                Element = element;
                Wrapper = wrapper;
                Bitmap = bitmap;
                Name = name;
                Description = description;
            }

            /// <summary>
            /// XmlSerializer requires this parameterless constructor; it gives empty GUIDs and
            /// strings.
            /// </summary>
            public InstalledElement()
            {
                Element = Guid.Empty;
                Wrapper = Guid.Empty;
                Bitmap = null;
                Name = String.Empty;
                Description = String.Empty;
            }
        }

        #region Класс описывающий форму
        /// <summary>
        /// The four public fields and Maximized are serialized, while Bounds only packs them into a
        /// Rectangle and unpacks them again.
        /// </summary>
        public struct FormBounds
        {
            public Int32 X;
            public Int32 Y;
            public Int32 Width;
            public Int32 Height;
            private bool _maximized;

            public FormBounds(Int32 x, Int32 y, Int32 w, Int32 h, bool maximize)
            {
                X = x;
                Y = y;
                Width = w;
                Height = h;
                _maximized = maximize;
            }

            [XmlIgnore()]
            public Rectangle Bounds
            {
                get
                {
                    return new Rectangle(X, Y, Width, Height);
                }
                set
                {
                    X = value.X;
                    Y = value.Y;
                    Width = value.Width;
                    Height = value.Height;
                }
            }

            public bool Maximized
            {
                get { return _maximized; }
                set { _maximized = value; }
            }
        }
        #endregion
    }

    /// <summary>
    /// Makes a property read-only whenever ProjectConfig.Instance is not interlaced. The value is
    /// re-read on every query, so it follows later changes to that setting.
    /// </summary>
    public class RenderReadOnlyAttribute : ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.CustomReadOnlyAttribute
    {
        public RenderReadOnlyAttribute() : base(true) {}

        public override bool IsReadOnly
        {
            get
            {
                return !TitleEditorCS.ProjectConfig.Instance.Interlaced;
            }
        }
    }
    /// <summary>
    /// Read-only unless the project's TV standard is Custom, re-evaluated on each query.
    /// </summary>
    public class CustomTVReadOnlyAttribute : ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.CustomReadOnlyAttribute
    {
        public CustomTVReadOnlyAttribute() : base(true) { }

        public override bool IsReadOnly
        {
            get
            {
                return !(ProjectConfig.Instance.Standard == ExtendedInterface.TV.EStandard.Custom);
            }
        }
    }
}
