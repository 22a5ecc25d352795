/*
 * Keeps the settings of one live video insert (board type and number, video source, video and
 * audio lines, transition time, offsets, crops and start point) as integers in an array indexed by
 * the SettingsType enum. It exposes them to a PropertyGrid through a display-name wrapper. The
 * drop-down name lists are built lazily from an XML board configuration and cached in fields until
 * the board type, the source or ResetBoards clears them. Changes to the transition time, the
 * offsets and Enabled are pushed to the parent control, while a requested destination rectangle is
 * only announced through a static event. SaveToText and LoadFromText round-trip the values as "Key
 * = value" lines, and loading ends with a per-element validation that puts invalid values back to
 * their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using ExtendedInterface.Localization;
using System.Collections;
using System.Reflection;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using System.Threading;
using LiveCustomEditor.Properties;
using System.Xml.XPath;
using LogotypeLib;
using LiveSettingsControl;


namespace LiveCustomEditor
{
    /// <summary>
    /// контейнер с данными, необходимыми для вывода в PropGrid
    /// </summary>
    public class LiveSettings
    {
        /// <summary>
        /// Used twice: as the file name looked up next to the entry assembly, and as the suffix of
        /// the embedded resource name (namespace + "." + this name) used when that file is absent
        /// or cannot be loaded.
        /// </summary>
        public const string liveBoardsConfigName = "LiveBoardsConfig.xml";
        /// <summary>
        /// Filled on first read of BoardsConfig and then kept; ResetBoards does not clear it, so a
        /// changed file is not re-read during the life of this object.
        /// </summary>
        private XmlDocument boardsConfig = null;
        /// <summary>
        /// The five name caches below use null to mean "rebuild on next read"; the BoardType and
        /// VideoSourceNumber setters and ResetBoards set them back to null.
        /// </summary>
        private string[] videoBoardNumberNames;//видео платы
        private string[] videoSourceNames;//источники видео
        private string[] videoLinesNames;//линии источника видео
        private string[] videoBoradsNames;//названия плат видео
        private string[] audioLinesNames;//линии источника аудио

        /// <summary>
        /// составление имен плат
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] VideoBoradsNames
        {
            get
            {
                // The list is built once and then returned from the cache until ResetBoards clears
                // it; the BoardType setter leaves it alone because it does not depend on the
                // selected board.
                if (videoBoradsNames == null)
                {
                    try
                    {
                        // BoardFamily gives an empty string when there is no parent or title
                        // region, and then no filter is added, so every board in the file is
                        // listed.
                        string boardFamilyName = BoardFamily;
                        string boardFamilyFilter = "";
                        if (!string.IsNullOrEmpty(boardFamilyName))
                        {
                            // For a family "FD300" the query becomes
                            // "liveboards/board[@family='FD300']", which keeps only boards of that
                            // family.
                            boardFamilyFilter = @"[@family='" + boardFamilyName + @"']";
                        }
                        XmlNodeList boardNodes = BoardsConfig.SelectNodes("liveboards/board" + boardFamilyFilter);
                        ArrayList blds = new ArrayList();
                        foreach (XmlNode bld in boardNodes)
                        {
                            // A board node without a "name" attribute throws here; the catch below
                            // then leaves the cache null and the single default name is used
                            // instead.
                            blds.Add(bld.Attributes["name"].Value);
                        }
                        videoBoradsNames = (string[])blds.ToArray(typeof(string));
                    }
                    catch
                    {
                    }
                    // The default applies only when the query threw; a query that matched no
                    // boards leaves an empty array, and BoardTypeString then falls back to "FD300"
                    // for every index.
                    if (videoBoradsNames == null)
                    {
                        ArrayList blds = new ArrayList();
                        blds.Add("FDExt");
                        videoBoradsNames = (string[])blds.ToArray(typeof(string));
                    }
                }
                return videoBoradsNames;
            }
        }
        /// <summary>
        /// составление списка плат
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] VideoBoardNumberNames
        {
            get
            {
                if (videoBoardNumberNames == null)
                {
                    // Used when the board is not found in the file, has no "max" attribute or the
                    // attribute is not an integer; the exceptions from those cases are swallowed
                    // below.
                    int count = 4;//количество плат по умолчанию
                    //находим нужный узел в файле конфигурации и считываем оттуда количество плат
                    try
                    {
                        // BoardTypeString turns the current BoardType index into a board name
                        // through VideoBoradsNames, so this list depends on the selected board
                        // type.
                        string query = "liveboards/board[@name='" + BoardTypeString + "']";
                        XmlNode boardNode = BoardsConfig.SelectSingleNode(query);
                        if (boardNode != null)
                        {
                            // A negative "max" makes the loop below run zero times and gives an
                            // empty list.
                            count = int.Parse(boardNode.Attributes["max"].Value);
                        }
                    }
                    catch
                    {
                    }
                    ArrayList brds = new ArrayList();
                    for (int i = 0; i < count; i++)
                    {
                        // Entries are one-based text: "max" = 2 gives {"1", "2"}. This fits
                        // BoardNumber, whose grid index 0 corresponds to the stored value 1 and so
                        // to the entry "1".
                        brds.Add((i + 1).ToString());
                    }
                    videoBoardNumberNames = (string[])brds.ToArray(typeof(string));
                }
                return videoBoardNumberNames;
            }
        }

        /// <summary>
        /// составление списка имен источников видео
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] VideoSourceNames
        {
            get
            {
                if (videoSourceNames == null)
                {
                    try
                    {
                        // The culture predicate is left open and closed after the language code is
                        // added, e.g. board FD300 and culture "ru" give
                        // "liveboards/board[@name='FD300']/src/name/culture[@name='ru']".
                        string classQuery = "liveboards/board[@name='" + BoardTypeString + "']/src/name/culture[@name='";
                        string culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                        XmlNodeList sourceNodes = BoardsConfig.SelectNodes(classQuery + culture + "']");
                        // When nothing is found for the current language, the English names are
                        // used; if those are missing too, the list stays empty and no exception
                        // occurs.
                        if (sourceNodes == null || sourceNodes.Count == 0)
                            sourceNodes = BoardsConfig.SelectNodes(classQuery + "en']");
                        ArrayList srcs = new ArrayList();
                        foreach (XmlNode src in sourceNodes)
                            srcs.Add(src.InnerText);
                        videoSourceNames = (string[])srcs.ToArray(typeof(string));
                    }
                    catch
                    {
                    }
                    // The two built-in names (input and output) appear only when the XML lookup
                    // threw, for example when BoardsConfig itself could not be loaded.
                    if (videoSourceNames == null)
                    {
                        ArrayList srcs = new ArrayList();
                        srcs.Add(Resources.VideoSourcesInputDisplayName);
                        srcs.Add(Resources.VideoSourcesOutputDisplayName);
                        videoSourceNames = (string[])srcs.ToArray(typeof(string));
                    }
                }
                return videoSourceNames;
            }
        }

        /// <summary>
        /// составление списка имен линий видео
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] VideoLinesNames
        {
            get
            {
                if (videoLinesNames == null)
                {
                    try
                    {
                        // The source is chosen by its numeric "value" attribute; with
                        // VideoSourceNumber 1 the predicate is src[@value=1]. If no such src
                        // exists, lineNode is null and the next line throws into the catch.
                        string nodeQuery = "liveboards/board[@name='" + BoardTypeString + "']/src[@value=" + VideoSourceNumber + "]";
                        XmlNode lineNode = BoardsConfig.SelectSingleNode(nodeQuery);
                        int count = int.Parse(lineNode.Attributes["lines"].Value);
                        string culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                        XmlNodeList domNodes = lineNode.SelectNodes("line/culture[@name='" + culture + "']");
                        // The localized names are used only when they are exactly as many as the
                        // "lines" attribute says; any other count switches to the English entries,
                        // whose number is not checked.
                        if (domNodes == null || domNodes.Count != count)
                            domNodes = lineNode.SelectNodes("line/culture[@name='en']");
                        ArrayList alstr = new ArrayList();
                        foreach (XmlNode node in domNodes)
                        {
                            alstr.Add(node.InnerText);
                        }
                        videoLinesNames = (string[])alstr.ToArray(typeof(string));
                    }
                    catch
                    {
                    }
                    // The five built-in names (current input plus four lines) are used only when
                    // the lookup threw, such as for a missing src or a bad "lines" attribute.
                    if (videoLinesNames == null)
                    {
                        ArrayList lns = new ArrayList();
                        lns.Add(Resources.VideoSourcesCurrentInputDisplayName);
                        lns.Add(Resources.VideoSourcesInputLineADisplayName);
                        lns.Add(Resources.VideoSourcesInputLineBDisplayName);
                        lns.Add(Resources.VideoSourcesInputLine3DisplayName);
                        lns.Add(Resources.VideoSourcesInputLine4DisplayName);
                        videoLinesNames = (string[])lns.ToArray(typeof(string));
                    }
                }
                return videoLinesNames;
            }
        }

        /// <summary>
        /// составление списка имен линий аудио
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] AudioLinesNames
        {
            get
            {
                if (audioLinesNames == null)
                {
                    try
                    {
                        // Audio lines sit in an "audio" child of the same src element that
                        // VideoLinesNames reads, so they too change with the board type and the
                        // video source.
                        string nodeQuery = "liveboards/board[@name='" + BoardTypeString + "']/src[@value=" + VideoSourceNumber + @"]/audio";
                        XmlNode lineNode = BoardsConfig.SelectSingleNode(nodeQuery);
                        int count = int.Parse(lineNode.Attributes["lines"].Value);
                        string culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                        XmlNodeList domNodes = lineNode.SelectNodes("line/culture[@name='" + culture + "']");
                        // Same rule as for video lines: a localized set is kept only if its count
                        // matches "lines", otherwise the English set is taken.
                        if (domNodes == null || domNodes.Count != count)
                            domNodes = lineNode.SelectNodes("line/culture[@name='en']");
                        ArrayList alstr = new ArrayList();
                        foreach (XmlNode node in domNodes)
                        {
                            alstr.Add(node.InnerText);
                        }
                        audioLinesNames = (string[])alstr.ToArray(typeof(string));
                    }
                    catch
                    {
                    }
                    if (audioLinesNames == null)
                    {
                        // Fallback of three names made by formatting Resources.LineFormat with 1,
                        // 2 and 3.
                        int count = 3;
                        ArrayList alstr = new ArrayList();
                        for (int i = 0; i < count; i++)
                        {
                            alstr.Add(string.Format(Resources.LineFormat, i + 1));
                        }
                        audioLinesNames = (string[])alstr.ToArray(typeof(string));
                    }
                }
                return audioLinesNames;
            }
        }

        /// <summary>
        /// Массив настроек
        /// </summary>
        private SettingsElement[] settings = null;
        /// <summary>
        /// Offsets, DestinationRectangle, SourceRectangle and turning Enabled on use this reference
        /// without a null check, so those members need a parent.
        /// </summary>
        private LiveSettingsCtrl parent;//родительский класс управляющий всем этим безобразием
        private PropertyGrid propGrid;//propertygrid 
        /// <summary>
        /// Created by GetCurrentSettings on the first SetView and reused afterwards, so the grid
        /// always edits the same wrapper around this object.
        /// </summary>
        private Object v5DispWrapper;//класс настоек для отображения в propertygrid

        #region Перечисления
        /// <summary>
        /// Идентификаторы полей в файле
        /// </summary>
        enum SettingsType : byte
        {
            /// <summary>
            /// The numbers double as indexes into the settings array and the names are the keys
            /// read by LoadFromText, so renaming or renumbering a member changes both the storage
            /// slot and the text format.
            /// </summary>
            None = 0,
            BoardNumber = 1,
            IsOutput = 2,
            InputLine = 3,
            AudioLine = 4,
            TransitionTime = 5,
            LeftOffset = 6,
            TopOffset = 7,
            RightOffset = 8,
            BottomOffset = 9,
            LeftCrop = 10,
            TopCrop = 11,
            RightCrop = 12,
            BottomCrop = 13,
            FromCurrentPosition = 14,
            BoardType = 15
        }

        #endregion

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="parent">CustomEditor или его наследник</param>
        public LiveSettings(LiveSettingsCtrl parent)
        {
            // typesCount is the number of SettingsType members (16). Because their values run from
            // 0 to 15 without gaps and Enum.GetValues returns them in ascending order, element j
            // gets type j, and every cast of SettingsType to int below is a valid array index.
            settings = new SettingsElement[typesCount];
            for (int j = 0; j < typesValues.Length; j++)
            {
                settings[j] = new SettingsElement();
                settings[j].Init((SettingsType)typesValues.GetValue(j));
            }
            // Setting false only stores the flag, so it is safe to do this before parent is
            // assigned; setting true here would call into a null parent.
            this.Enabled = false;
            this.parent = parent;
        }

        /// <summary>
        /// конструкция конфигурации плат
        /// </summary>
        /// <remarks>
        /// по сути ленивый конструктор
        /// </remarks>
        private XmlDocument BoardsConfig
        {
            get
            {
                if (boardsConfig == null)
                {
                    // The local configuration is looked for in the directory of the entry
                    // assembly, not of this library.
                    string exDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string localFileName = Path.Combine(exDir, liveBoardsConfigName);
                    // The document is assigned before any Load call, so if the resource load below
                    // also throws, later reads return this empty document instead of retrying, and
                    // every query then finds nothing.
                    boardsConfig = new XmlDocument();
                    // A local file takes priority; the embedded copy is used when the file is
                    // missing or when it fails to load, e.g. because of malformed XML.
                    if (File.Exists(localFileName))
                    {
                        try
                        {
                            boardsConfig.Load(localFileName);
                        }
                        catch
                        {
                            // With the namespace LiveCustomEditor the resource name is
                            // "LiveCustomEditor.LiveBoardsConfig.xml".
                            using (Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + "." + liveBoardsConfigName))
                            {
                                boardsConfig.Load(strm);
                            }
                        }
                    }
                    else
                    {
                        using (Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + "." + liveBoardsConfigName))
                        {
                            boardsConfig.Load(strm);
                        }
                    }
                }
                return boardsConfig;
            }
        }

        /// <summary>
        /// Семейство поддерживаемых плат
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string BoardFamily
        {
            get
            {
                // Returns an empty string without caching, so a parent or region that appears
                // later is still queried on the next read.
                if (parent == null || parent.TitleRegion == null)
                {
                    return string.Empty;
                }

                // The family is asked for only while the cache is empty; an editor that does not
                // implement the interface leaves it empty, so the request is repeated on every
                // read.
                if (string.IsNullOrEmpty(boardFamily))
                {
                    try
                    {
                        // The "as" cast yields null when the COM object does not support
                        // ISLTMTitleCustomUIEditor2, and then the family stays empty.
                        ISLTMTitleCustomUIEditor2 customEditor = parent.TitleRegion.TitleComObject as ISLTMTitleCustomUIEditor2;
                        if (customEditor != null)
                        {
                            // Command code 0 (GetBoardFamily) is sent together with the parent's
                            // PropertyIndex.
                            boardFamily = customEditor.GetCustomParams(parent.PropertyIndex, (uint)ECustomParamCommands.GetBoardFamily);

                            // для обратной совместимости
                            if (string.IsNullOrEmpty(boardFamily))
                            {
                                // An empty answer is replaced by "FD300", so an editor that
                                // supports the interface always gives a non-empty family.
                                boardFamily = "FD300";
                            }
                        }
                    }
                    catch
                    {
                        // необязательная настройка - просто не работает в старых версиях
                    }
                }

                return boardFamily;
            }
        }

        /// <summary>
        /// Command codes passed to GetCustomParams after conversion to uint.
        /// </summary>
        enum ECustomParamCommands
        {
            GetBoardFamily = 0,
        };

        string boardFamily = string.Empty;

        /// <summary>
        /// работает как makelong из winapi
        /// </summary>
        private uint MakeLong(uint low, uint high)
        {
            // Puts the low 16 bits of low in bits 0-15 and the low 16 bits of high in bits 16-31;
            // low = 0x1234 and high = 0x5 give 0x00051234. Higher bits of either argument are
            // dropped.
            return (uint)((ushort)(low & 0xffff) | (uint)((ushort)(high & 0xffff)) << 16);
        }

        /// <summary>
        /// обнуление имен линий
        /// </summary>
        public void ResetBoards()
        {
            // Clears the line, board-number and board-name caches so the next reads rebuild them;
            // the video-source names, the family and the loaded XML are kept.
            videoLinesNames = null;
            audioLinesNames = null;
            videoBoardNumberNames = null;
            videoBoradsNames = null;
           if (propGrid != null)
            {
                // The grid is refreshed so that it reads the rebuilt lists; nothing is refreshed
                // before SetView has been called.
                propGrid.Refresh();
            }
        }

#region Общедоступные свойства
#region Board type
        /// <summary>
        /// Тип платы
        /// </summary>
        [LocDisplayNameAttribute("BoardTypeName", typeof(LiveSettings))]
        [TypeConverterAttribute(typeof(VideoBoardsTypeConverter))]
        [LocDescriptionAttribute("BoardTypeDescription", typeof(LiveSettings))]
        [SortIndex(0)]
        [DefaultValueAttribute(0)]
        public int BoardType
        {
            get
            {
                // The value is an index into VideoBoradsNames; BoardTypeString turns it into the
                // name that is saved to text.
                return settings[(int)SettingsType.BoardType].IntValue;
            }
            set
            {
                // Work is done only when the index really changes, so selecting the same board
                // again keeps the cached lists.
                if (settings[(int)SettingsType.BoardType].IntValue != value)
                {
                    //обнуление числа линий
                    videoLinesNames = null;
                    audioLinesNames = null;
                    //обнуление числа плат
                    videoBoardNumberNames = null;
                    // The caches are cleared before the new value is stored, so the grid refresh
                    // below rebuilds them for the new board.
                    settings[(int)SettingsType.BoardType].IntValue = value;
                    //если вдруг фронтэнд работает без Grid-а
                    if (propGrid != null)
                    {
                        propGrid.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Текст в соответствии с фактическими установками
        /// </summary>
        private string BoardTypeString
        {
            get
            {
                string[] boardTypes = VideoBoradsNames;
                // An index outside the name list gives "FD300"; for example, BoardType 3 with only
                // two names known returns "FD300".
                if (boardTypes != null
                    && BoardType >= 0
                    && BoardType < boardTypes.Length)
                {
                    return boardTypes[BoardType];
                }
                else
                {
                    return "FD300";
                }
            }
            set
            {
                // The name is matched exactly and case-sensitively against VideoBoradsNames; the
                // match is assigned through BoardType so the dependent caches are cleared.
                string[] boardTypes = VideoBoradsNames;
                if (boardTypes != null)
                {
                    for (int i = 0; i < boardTypes.Length; i++)
                    {
                        if (value.Equals(boardTypes[i]))
                        {
                            // Returning here skips the exception below, which is reached only when
                            // no name matched; LoadFromText catches it and reports the line.
                            BoardType = i;
                            return;
                        }
                    }

                    // не получилось
                    throw new InvalidDataException(
                        string.Format(Resources.LoadingErrorBoardType, value, boardTypes[0]));
                }
            }
        }
#endregion


        /// <summary>
        /// Номер платы
        /// </summary>
        /// <remarks>Внутри нумерация с 0!</remarks>
        [LocDisplayNameAttribute("BoardNumberName", typeof(LiveSettings))]
        [TypeConverterAttribute(typeof(VideoBoardNumberTypeConverter))]
        [LocDescriptionAttribute("BoardNumberDescription", typeof(LiveSettings))]
        [SortIndex(1)]
        [DefaultValueAttribute(0)]
        public int BoardNumber
        {
            get
            {
                // Stored one-based and shown zero-based: the stored default 1 is index 0, and a
                // stored 3 is shown as index 2, the entry "3" of VideoBoardNumberNames.
                return settings[(int)SettingsType.BoardNumber].IntValue - 1;
            }
            set
            {
                // Adding 1 keeps the stored value one-based, which is what SaveToText writes and
                // Validate checks (minimum 1).
                settings[(int)SettingsType.BoardNumber].IntValue = value + 1;
            }
        }
        /// <summary>
        /// IsOutput
        /// </summary>
        /// <remarks>On LiveIO - 0 Input, else - Output(1..n)</remarks>
        [LocDisplayNameAttribute("VideoSourceName", typeof(LiveSettings))]
        [TypeConverterAttribute(typeof(VideoSourceNamesTypeConverter))]
        [LocDescriptionAttribute("VideoSourceDescription", typeof(LiveSettings))]
        [SortIndex(2)]
        [DefaultValueAttribute(0)]
        public int VideoSourceNumber
        {
            get
            {
                // Stored under the IsOutput key, which is also the key written by SaveToText.
                return settings[(int)SettingsType.IsOutput].IntValue;
            }
            set
            {
                // The line lists are read from src[@value=N], so they are cleared only when the
                // source really changes.
                if (settings[(int)SettingsType.IsOutput].IntValue != value)
                {
                    videoLinesNames = null;
                    audioLinesNames = null;
                    settings[(int)SettingsType.IsOutput].IntValue = value;
                    if (propGrid != null)
                    {
                        propGrid.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// InputLine
        /// </summary>
        /// <remarks>On LiveIO - 0 Input, else - Output</remarks>
        [LocDisplayNameAttribute("VideoLinesName", typeof(LiveSettings))]
        [TypeConverterAttribute(typeof(VideoLinesTypeConverter))]
        [LocDescriptionAttribute("VideoLinesDescription", typeof(LiveSettings))]
        [SortIndex(3)]
        [DefaultValueAttribute(0)]
        public int InputLine
        {
            get
            {
                // Stored as given, without the one-based shift used by BoardNumber and AudioLine.
                return settings[(int)SettingsType.InputLine].IntValue;
            }
            set
            {
                settings[(int)SettingsType.InputLine].IntValue = value;
            }
        }
        /// <summary>
        /// AudioLine
        /// </summary>
        [LocDisplayNameAttribute("AudioLineNumbersName", typeof(LiveSettings))]
        [TypeConverterAttribute(typeof(AudioLinesTypeConverter))]
        [LocDescriptionAttribute("AudioLineNumbersDescription", typeof(LiveSettings))]
        [SortIndex(4)]
        [DefaultValueAttribute(0)]
        public int AudioLine
        {
            get
            {
                // Stored one-based like BoardNumber: stored 1 (the default) is index 0.
                return settings[(int)SettingsType.AudioLine].IntValue - 1;
            }
            set
            {
                // Storing value + 1 keeps Validate's minimum of 1 equal to index 0.
                settings[(int)SettingsType.AudioLine].IntValue = value + 1;
            }
        }

        /// <summary>
        /// TransitionTime
        /// </summary>
        /// <remarks>0..30000, 1 step = 1/60 sec</remarks>
        [LocDisplayNameAttribute("TransitionTimeName", typeof(LiveSettings))]
        [LocDescriptionAttribute("TransitionTimeDescription", typeof(LiveSettings))]
        [SortIndex(5)]
        [DefaultValueAttribute(0)]
        public int TransitionTime
        {
            get
            {
                // Values loaded by LoadFromText are written directly into the array and do not
                // pass through the clamp below, so Validate only checks that they are not
                // negative.
                return settings[(int)SettingsType.TransitionTime].IntValue;
            }
            set
            {
                // Clamped to 0..30000, e.g. -5 becomes 0 and 40000 becomes 30000.
                int res = Math.Max(value, 0);
                res = Math.Min(res, 30000);
                settings[(int)SettingsType.TransitionTime].IntValue = res;

                // send this change to editor
                if (Enabled && parent != null)
                {
                    // The parent gets the clamped value, and only while Enabled is set.
                    parent.Duration = res;
                }
            }
        }

        /// <summary>
        /// Grid-facing view of Offsets; each read builds a new wrapper, and an edit is unwrapped
        /// and passed through the Offsets validation.
        /// </summary>
        [LocDisplayNameAttribute("OffsetsName", typeof(LiveSettings))]
        [LocDescriptionAttribute("OffsetsDescription", typeof(LiveSettings))]
        [SortIndex(6)]
        public FourIntsNameWrapper OffsetsNamed
        {
            get
            {
                // A new FourInts is built from the four stored offsets on every read, so changing
                // the returned object does not change these settings.
                return new FourIntsNameWrapper(Offsets);
            }
            set
            {
                Offsets = value.Unwrap;
            }
        }

        /// <summary>
        /// Offsets
        /// </summary>        
        [Browsable(false)]        
        public FourInts Offsets
        {
            get
            {
                return new FourInts(LeftOffset, TopOffset, RightOffset, BottomOffset);
            }
            set
            {
                FourInts val = value;
                // All four offsets must be non-negative and the opposite pairs must fit in the
                // parent region: with a width of 720, left 100 plus right 620 is accepted and
                // right 621 is not.
                if (val.Left >= 0 && val.Top >= 0 && val.Bottom >= 0 && val.Right >= 0 &&
                    val.Left + val.Right <= parent.RegionRectangle.Width &&
                    val.Top + val.Bottom <= parent.RegionRectangle.Height)
                {
                    // On success the four values are written together; on failure nothing is
                    // stored and ArgumentOutOfRangeException is thrown.
                    settings[(int)SettingsType.LeftOffset].IntValue = val.Left;
                    settings[(int)SettingsType.TopOffset].IntValue = val.Top;
                    settings[(int)SettingsType.RightOffset].IntValue = val.Right;
                    settings[(int)SettingsType.BottomOffset].IntValue = val.Bottom;

                    // Only while Enabled does the parent recompute its destination (argument
                    // false) and repaint.
                    if (Enabled)
                    {
                        parent.UpdateDestination(false);
                        parent.Invalidate();
                    }
                }
                else
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// LeftOffset
        /// </summary>
        [Browsable(false)]
        public int LeftOffset
        {
            // The single offsets have no setters; they change only through Offsets or through
            // LoadFromText writing the array directly.
            get
            {
                return settings[(int)SettingsType.LeftOffset].IntValue;
            }
        }
        /// <summary>
        /// TopOffset
        /// </summary>
        [Browsable(false)]
        public int TopOffset
        {
            get
            {
                return settings[(int)SettingsType.TopOffset].IntValue;
            }
        }
        /// <summary>
        /// RightOffset
        /// </summary>
        [Browsable(false)]
        public int RightOffset
        {
            get
            {
                return settings[(int)SettingsType.RightOffset].IntValue;
            }
        }
        /// <summary>
        /// BottomOffset
        /// </summary>
        [Browsable(false)]
        public int BottomOffset
        {
            get
            {
                return settings[(int)SettingsType.BottomOffset].IntValue;
            }
        }

        /// <summary>
        /// Unlike OffsetsNamed, there is no separate FourInts property behind this one; the wrapper
        /// is built from the four crop properties.
        /// </summary>
        [LocDisplayNameAttribute("CropsName", typeof(LiveSettings))]
        [LocDescriptionAttribute("CropsDescription", typeof(LiveSettings))]
        [SortIndex(7)]
        public FourIntsNameWrapper Crops
        {
            get
            {
                return new FourIntsNameWrapper(new FourInts(LeftCrop, TopCrop, RightCrop, BottomCrop));
            }
            set
            {
                var val = value.Unwrap;
                // Only negative values are rejected; the crops are not checked against any
                // rectangle size.
                if (val.Left >= 0 && val.Top >= 0 && val.Bottom >= 0 && val.Right >= 0)
                {
                    // The values go through the plain crop setters, which neither refresh the grid
                    // nor notify the parent.
                    LeftCrop = val.Left;
                    TopCrop = val.Top;
                    RightCrop = val.Right;
                    BottomCrop = val.Bottom;
                }
                else
                    throw new ArgumentOutOfRangeException();

            }
        }
        /// <summary>
        /// LeftCrop
        /// </summary>
        [Browsable(false)]
        public int LeftCrop
        {
            get
            {
                return settings[(int)SettingsType.LeftCrop].IntValue;
            }
            set
            {
                settings[(int)SettingsType.LeftCrop].IntValue = value;
            }
        }
        /// <summary>
        /// TopCrop
        /// </summary>
        [Browsable(false)]
        public int TopCrop
        {
            get
            {
                return settings[(int)SettingsType.TopCrop].IntValue;
            }
            set
            {
                settings[(int)SettingsType.TopCrop].IntValue = value;
            }
        }
        /// <summary>
        /// RightCrop
        /// </summary>
        [Browsable(false)]
        public int RightCrop
        {
            get
            {
                return settings[(int)SettingsType.RightCrop].IntValue;
            }
            set
            {
                settings[(int)SettingsType.RightCrop].IntValue = value;
            }
        }
        /// <summary>
        /// BottomCrop
        /// </summary>
        [Browsable(false)]
        public int BottomCrop
        {
            get
            {
                return settings[(int)SettingsType.BottomCrop].IntValue;
            }
            set
            {
                settings[(int)SettingsType.BottomCrop].IntValue = value;
            }
        }


        /// <summary>
        /// sourceRectangle (ReadOnly)
        /// </summary>
        [LocDisplayNameAttribute("SourceRectangleName", typeof(LiveSettings))]
        [LocDescriptionAttribute("SourceRectangleDescription", typeof(LiveSettings))]
        [SortIndex(8)]
        public LocRectangle LocSourceRectangle
        {
            get
            {
                // Read-only view that wraps the parent's current source rectangle on every read.
                return new LocRectangle(SourceRectangle);
            }
        }

        [Browsable(false)]
        public System.Drawing.Rectangle SourceRectangle
        {
            get
            {
                // Taken directly from the parent, not from the stored settings, so it is not saved
                // by SaveToText.
                return parent.SourceRectangle;
            }
        }

        /// <summary>
        /// destinationRectangle
        /// </summary>
        [LocDisplayNameAttribute("DestinationRectangleName", typeof(LiveSettings))]
        [LocDescriptionAttribute("DestinationRectangleDescription", typeof(LiveSettings))]
        [SortIndex(9)]
        public LocRectangle LocDestinationRectangle
        {
            get
            {
                return new LocRectangle(DestinationRectangle);
            }
            set
            {
                // The grid value is copied into a System.Drawing.Rectangle and handed to the
                // DestinationRectangle setter, which decides whether anything happens.
                DestinationRectangle = new Rectangle(value.X, value.Y, value.Width, value.Height);
            }
        }
        
        /// <summary>
        /// destinationRectangle
        /// </summary>
        [Browsable(false)]                
        public System.Drawing.Rectangle DestinationRectangle
        {
            get
            {
                // The parent region shrunk by the offsets: region (0, 0, 720, 576) with offsets
                // 10, 20, 30, 40 gives left 10, top 20, right 690, bottom 536, which is 680 x 516.
                System.Drawing.Rectangle outRectangle = parent.RegionRectangle;
                return System.Drawing.Rectangle.FromLTRB(outRectangle.Left + LeftOffset, outRectangle.Top + TopOffset, outRectangle.Right - RightOffset, outRectangle.Bottom - BottomOffset);
            }
            set
            {

                // The request is passed on only when it lies wholly inside the parent region (its
                // intersection with the region is itself); any other rectangle is ignored without
                // an error.
                if (System.Drawing.Rectangle.Intersect(value, parent.RegionRectangle) == value)
                {
                    if (NewRectangleEvent != null)
                    {
                        // The setter changes no offsets itself; handlers of the static event,
                        // shared by all instances, receive this object as sender and the requested
                        // rectangle.
                        NewRectangleEvent(this, new NewRectangleEventArgs(value));
                    }
                }

            }
        }
        /// <summary>
        /// Начальная точка привязки
        /// </summary>
        /// <remarks>0 - WholeRegion, 1 - currentPosition</remarks>
        [LocDisplayNameAttribute("StartFromName", typeof(LiveSettings))]
        [LocDescriptionAttribute("StartFromDescription", typeof(LiveSettings))]
        [SortIndex(10)]
        [DefaultValueAttribute(typeof(EStartFrom), "WholeRegion")]

        public EStartFrom StartFrom
        {
            get
            {
                // The stored integer is cast without checking, so a loaded value other than the
                // EStartFrom members comes back as an undefined enum value.
                return (EStartFrom)FromCurrentPosition;
            }
            set
            {
                FromCurrentPosition = (int)value;
            }
        }
        /// <summary>
        /// FromCurrentPosition
        /// </summary>
        /// <remarks>0 - WholeRegion, 1 - currentPosition</remarks>
        [Browsable(false)]
        public int FromCurrentPosition
        {
            get
            {
                return settings[(int)SettingsType.FromCurrentPosition].IntValue;
            }
            set
            {
                // No range check here; LoadFromText's validation rejects only negative values for
                // this key.
                settings[(int)SettingsType.FromCurrentPosition].IntValue = value;
            }
        }
#endregion


        /// <summary>
        /// уведомление об изменении параметров выноса
        /// </summary>
        public static event NewRectangleHandler NewRectangleEvent;

        /// <summary>
        /// Сбор текущих настроек в одну структуру
        /// </summary>
        /// <returns>Объект LiveSettings, обработанный класом-заглушкой для PropertyGrid</returns>
        private object GetCurrentSettings()
        {
            // The wrapper is made once per instance, so later SetView calls hand the same object
            // to the grid.
            if (v5DispWrapper == null)
            {
                v5DispWrapper = new PropDispNameWrapper(this);
            }

            return v5DispWrapper;
        }

        /// <summary>
        /// Включить/выключить режим трансформренга
        /// </summary>
        [Browsable(false)]
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                // The flag is stored first; turning on then makes the parent update its
                // destination (argument true) and its duration and repaint, while turning off only
                // stores the flag.
                _Enabled = value;
                if (_Enabled)
                {
                    parent.UpdateDestination(true);
                    parent.UpdateDuration();
                    parent.Invalidate();
                }
            }
        }
        //режим трансформренга
        private bool _Enabled;

        /// <summary>
        /// Устанавка контрола, связанного с классом Settings
        /// </summary>
        public void SetView(PropertyGrid view)
        {
            // Until this is called propGrid is null and the setters skip their Refresh calls.
            propGrid = view;
            // The grid gets the PropDispNameWrapper around this object, not this object itself.
            propGrid.SelectedObject = this.GetCurrentSettings();
        }

        #region Save/Load

        /// <summary>
        /// Сохранение настроек в текст
        /// </summary>
        public void SaveToText(TextWriter writer)
        {
            // The board type is written as a name, not an index; LoadFromText maps it back through
            // BoardTypeString.
            writer.WriteLine("BoardType = {0}", BoardTypeString);
            // BoardNumber + 1 is the stored one-based value, so the text holds the same number
            // that Validate checks.
            writer.WriteLine("BoardNumber = {0}", BoardNumber + 1);
            writer.WriteLine("IsOutput = {0}", VideoSourceNumber);
            writer.WriteLine("InputLine = {0}", InputLine);

            // AudioLine is written only when it is not at its default index 0, so a saved file has
            // no AudioLine key for the default.
            if (this.AudioLine != 0)
            {
                writer.WriteLine("AudioLine = {0}", AudioLine + 1);
            }

            writer.WriteLine("TransitionTime = {0}", TransitionTime);
            writer.WriteLine("LeftOffset = {0}", LeftOffset);
            writer.WriteLine("TopOffset = {0}", TopOffset);
            writer.WriteLine("RightOffset = {0}", RightOffset);
            writer.WriteLine("BottomOffset = {0}", BottomOffset);

            writer.WriteLine("LeftCrop = {0}", LeftCrop);
            writer.WriteLine("TopCrop = {0}", TopCrop);
            writer.WriteLine("RightCrop = {0}", RightCrop);
            writer.WriteLine("BottomCrop = {0}", BottomCrop);
            writer.WriteLine("FromCurrentPosition = {0}", FromCurrentPosition);
        }


        /// <summary>
        /// Загрузка параметров из текста
        /// </summary>
        public void LoadFromText(TextReader reader, out string errorMessage)
        {
            StringBuilder errResult = new StringBuilder();
            string line;
            int currentLine = 1;
            while ((line = reader.ReadLine()) != null)
            {
                try
                {
                    // "TransitionTime = 60" splits into "TransitionTime" and "60"; extra '='
                    // characters create more pieces, which are ignored after the second.
                    string[] pieces = line.Split('=');
                    // A line without '=' is skipped without an error but still counted in
                    // currentLine.
                    if (pieces.Length >= 2)
                    {
                        for (int i = 0; i < pieces.Length; i++)
                        {
                            pieces[i] = pieces[i].Trim();
                        }
                        // Only exact, case-sensitive enum names are accepted, and unknown keys are
                        // ignored without an error; "None" is also a defined name and writes
                        // element 0.
                        if (Enum.IsDefined(typeof(SettingsType), pieces[0]))
                        {
                            SettingsType type = (SettingsType)Enum.Parse(typeof(SettingsType), pieces[0]);
                            string textVal = pieces[1];
                            // A trailing "//" comment is removed from the value, e.g. "60 // one
                            // second" becomes "60".
                            int comment = textVal.IndexOf("//");
                            if (comment != -1)
                            {
                                textVal = textVal.Remove(comment).Trim();
                            }
                            if (type != SettingsType.BoardType)
                            {
                                // The parsed value is written straight into the array, without the
                                // property setters, so there is no clamping, no cache reset and no
                                // notification; a value that is not an integer throws, and that
                                // line is reported.
                                int val = int.Parse(textVal);
                                settings[(byte)type].IntValue = val;
                            }
                            else
                            {
                                // The board type goes through the BoardTypeString setter, which
                                // clears caches through BoardType or throws for an unknown name.
                                BoardTypeString = textVal;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Each failing line adds one entry with its one-based line number, the
                    // exception message and the trimmed text, and reading goes on with the next
                    // line.
                    errResult.AppendFormat(Resources.LineErrorFormat, currentLine, exc.Message, line.Trim());
                    errResult.AppendLine();
                }
                // Counts every line read, including blank and skipped ones, so reported numbers
                // match line numbers in the text.
                currentLine++;
            }
            reader = null;
            //проверка корректности значений
            for (int i = 0; i < typesValues.Length; i++)
            {
                try
                {
                    // Validation runs only after all lines are read, so it sees the final values;
                    // an invalid element is reset to its default and its message is collected.
                    string errMsg;
                    if (!settings[i].Validate(out errMsg))
                    {
                        errResult.AppendLine(errMsg);
                    }
                }
                catch (Exception exc)
                {
                    errResult.AppendLine(exc.Message);
                }
            }
            //проверка корректности высоты и ширины DestinationRectangle
            Rectangle destn = this.DestinationRectangle;
            // Offsets larger than the region give a negative size: with width 720, left 500 and
            // right 300 make the width -80. This is reported but not corrected.
            if (destn.Height < 0 || destn.Width < 0)
            {
                errResult.AppendLine(Resources.LoadingErrorDestination);
            }
            // A null message means every line and every value was accepted.
            if (errResult.Length == 0)
            {
                errorMessage = null;
            }
            else
            {
                errorMessage = errResult.ToString();
            }
        }

        #endregion


        /// <summary>
        /// Элемент данных
        /// </summary>
        private class SettingsElement
        {
            //тип поля
            private SettingsType type;
            //целочисленное значение
            private object iValue;
            //значение по умолчанию
            private bool defaultVal;

            /// <summary>
            /// Тип поля
            /// </summary>
            public SettingsType ElementType
            {
                get
                {
                    return type;
                }
            }

            /// <summary>
            /// Целочисленное представлениие
            /// </summary>
            public int IntValue
            {
                get
                {
                    // Init and the setter always store an int, so -1 comes back only if iValue
                    // holds something else.
                    if (iValue is int)
                        return (int)iValue;
                    else
                        return -1;
                }
                set
                {
                    // The default flag is cleared on every write, even when the value equals the
                    // default.
                    iValue = value;
                    defaultVal = false;
                }
            }

            /// <summary>
            /// явлейца ли данная настойка значением по умолчанию
            /// </summary>
            public bool DefaultVal
            {
                get
                {
                    return defaultVal;
                }
            }

            /// <summary>
            /// Получение значения по умолчанию для элемента
            /// </summary>
            /// <param name="valType">Тип элемента</param>
            public int GetDefaultValue(SettingsType valType)
            {
                // The switch reads the field type, not the parameter valType; Init assigns the
                // field first, so both agree there. Every default is 0 except the one-based
                // BoardNumber and AudioLine, whose default 1 is index 0.
                switch (type)
                {
                    case SettingsType.BoardType: return (0);
                    case SettingsType.BoardNumber: return (1);
                    case SettingsType.IsOutput: return (0);
                    case SettingsType.InputLine: return (0);
                    case SettingsType.AudioLine: return (1);
                    case SettingsType.TransitionTime: return (0);
                    case SettingsType.LeftOffset: return (0);
                    case SettingsType.TopOffset: return (0);
                    case SettingsType.RightOffset: return (0);
                    case SettingsType.BottomOffset: return (0);
                    case SettingsType.LeftCrop: return (0);
                    case SettingsType.TopCrop: return (0);
                    case SettingsType.RightCrop: return (0);
                    case SettingsType.BottomCrop: return (0);
                    case SettingsType.FromCurrentPosition: return (0);
                    default: return (0);
                }
            }

            /// <summary>
            /// Инициализация параметра (предполагается, что параметр при инициализации имеет значение по умолчанию)
            /// </summary>
            /// <param name="type">Тип параметра</param>
            public void Init(SettingsType type)
            {
                // The type must be set before GetDefaultValue runs, because that method switches
                // on this field.
                this.type = type;
                this.iValue = GetDefaultValue(type);
                defaultVal = true;
            }

            /// <summary>
            /// Проверка корректости параметора, изменение параметра на значение по умолчанию при неккоректности
            /// </summary>
            /// <param name="errMsg">Сообщение об ошибке при некоректности</param>
            /// <returns>true - коректен, false - некорректен</returns>
            public bool Validate(out string errMsg)
            {
                // Each type has only a lower bound (1 for BoardNumber and AudioLine, 0 for the
                // rest) and no upper bound, so BoardNumber 9 with four boards passes. None has no
                // case and is always valid.
                errMsg = null;
                int def = GetDefaultValue(type);
                switch (type)
                {
                    case SettingsType.BoardType:
                        if (IntValue < 0)
                        {
                            // The message shows the rejected value and the default it is replaced
                            // with.
                            errMsg = string.Format(LiveCustomEditor.Properties.Resources.LoadingErrorBoardType, IntValue, def);
                            IntValue = def;
                        }
                        break;
                    case SettingsType.BoardNumber:
                        if (IntValue < 1)
                        {
                            errMsg = string.Format(LiveCustomEditor.Properties.Resources.LoadingErrorBoardNumber, IntValue, def);
                            IntValue = def;
                        }
                        break;
                    case SettingsType.IsOutput:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorInOut;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.InputLine:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorInputLine;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.AudioLine:
                        // AudioLine is reset without setting errMsg, so this case still returns
                        // true and adds nothing to the load errors.
                        if (IntValue < 1)
                        {
                            IntValue = def;
                        }
                        break;
                    case SettingsType.TransitionTime:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorTransitionTime;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.LeftOffset:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorLeftOffset;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.TopOffset:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorTopOffset;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.RightOffset:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorRightOffset;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.BottomOffset:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorBottomOffset;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.LeftCrop:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorLeftCrop;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.TopCrop:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorTopCrop;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.RightCrop:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorRightCrop;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.BottomCrop:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorBottomCrop;
                            IntValue = def;
                        }
                        break;
                    case SettingsType.FromCurrentPosition:
                        if (IntValue < 0)
                        {
                            errMsg = LiveCustomEditor.Properties.Resources.LoadingErrorFromCurrentPosition;
                            IntValue = def;
                        }
                        break;
                }
                // False exactly when a message was produced; the value has already been reset to
                // the default by then.
                if (errMsg != null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// Static initializers run in text order, so this field must stay above typesCount, which
        /// reads its Length.
        /// </summary>
        private static readonly Array typesValues = Enum.GetValues(typeof(SettingsType));
        private static readonly int typesCount = typesValues.Length;
    }
}
