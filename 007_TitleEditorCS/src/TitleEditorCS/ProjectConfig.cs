/*
 * The project's display and TV settings: screen size, TV standard, frame rate, interlacing, grid, zoom,
 * background, invisible area, sound device, z-order and script debugging. One instance at a time
 * (Instance), shown in the property grid through PropDispNameWrapper and saved inside Config. Setters
 * raise the static events the screen, the regions and the project follow; a new screen size is first
 * offered to CheckScreenSizeEvent, whose handler refuses it by throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;
using ExtendedInterface.Localization;
using ExtendedInterface.TV;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;

namespace TitleEditorCS
{
    /// <summary>
    /// Most setters return early when the value is unchanged, so ProjectChange and the static
    /// events fire only on real changes. DebugScript and the two Argb properties are the
    /// exceptions.
    /// </summary>
    public class ProjectConfig
    {
        public enum ERenderType
        {
            [LocDisplayName("RenderProgressive", typeof(ProjectConfig))]
            Single,
            [LocDisplayName("RenderInterlacedBoth", typeof(ProjectConfig))]
            InterlaceBoth,
            [LocDisplayName("RenderInterlacedByFields", typeof(ProjectConfig))]
            InterlaceByFields
        }

        /// <summary>Screen pixels to display pixels: 1x2 shows the screen at half size.</summary>
        public enum EScreenZoom
        {
            [LocDisplayName("ScreenZoom1x1DisplayName", typeof(ProjectConfig))]
            Zoom1x1,
            [LocDisplayName("ScreenZoom1x2DisplayName", typeof(ProjectConfig))]
            Zoom1x2,
            [LocDisplayName("ScreenZoom1x3DisplayName", typeof(ProjectConfig))]
            Zoom1x3,
            [LocDisplayName("ScreenZoom1x4DisplayName", typeof(ProjectConfig))]
            Zoom1x4,
            [LocDisplayName("ScreenZoom2x1DisplayName", typeof(ProjectConfig))]
            Zoom2x1,
            [LocDisplayName("ScreenZoom2x3DisplayName", typeof(ProjectConfig))]
            Zoom2x3,
            [LocDisplayName("ScreenZoom3x2DisplayName", typeof(ProjectConfig))]
            Zoom3x2,
            [LocDisplayName("ScreenZoom4x3DisplayName", typeof(ProjectConfig))]
            Zoom4x3
        }

        /// <summary>
        /// Indexed by (int)EScreenZoom, so its order must follow the enum's. Zoom1x2 at index 1
        /// gives 2.0 screen pixels per display pixel, which is half size. Zoom2x1 at index 4 gives
        /// 0.5, which doubles the screen on display. Zoom3x2 at index 6 gives 2/3.
        /// </summary>
        private static readonly double[] zoomFactors = { 1.0, 2.0, 3.0, 4.0, 0.5, 1.5, 2.0 / 3.0, 0.75 };

        public class ScreenSizeChangedEventArgs : EventArgs
        {
            public ScreenSizeChangedEventArgs(Size screenSize) { ScreenSize = screenSize; }
            public Size ScreenSize { get; private set; }
        }
        public delegate void ScreenSizeChangedHandle(object sender, ScreenSizeChangedEventArgs e);

        public class GridChangedEventArgs : EventArgs
        {
            /// <summary>
            /// cx is the grid's width and cy its height, both in screen pixels.
            /// </summary>
            public GridChangedEventArgs(Size grid) { cx = grid.Width; cy = grid.Height; }
            public int cx { get; private set; }
            public int cy { get; private set; }
        }
        public delegate void GridChangedHandle(object sender, GridChangedEventArgs e);

        /// <summary>
        /// OnChanged raises this from any instance that is not loading. The screen, grid and debug
        /// events below are raised only by the installed instance.
        /// </summary>
        public static event EventHandler ProjectChange;
        public static event ScreenSizeChangedHandle ScreenSizeChangedEvent;
        /// <summary>
        /// Raised before a new size is stored. A handler refuses by throwing, and the exception
        /// leaves SetScreenSize before any assignment, so size, standard and frame rate stay as
        /// they were.
        /// </summary>
        public static event ScreenSizeChangedHandle CheckScreenSizeEvent;
        public static event GridChangedHandle GridChangedEvent;
        public static event EventHandler DebugScriptChanged;

        /// <summary>
        /// Created lazily by Instance and replaced by NewProjectConfig. Setters compare against it
        /// to decide whether to raise the static events.
        /// </summary>
        private static ProjectConfig instance;

        private Size _screenSize = TVStandardHelper.defScreenSize;
        private EStandard _standard = EStandard.PAL720x576;
        private double _frameRate = 25;
        private bool _interlaced = true;
        private ERenderType _renderType = ERenderType.InterlaceByFields;
        private Size _gridSize = new Size(8, 8);
        private bool _drawGrid = true;
        private EScreenZoom _screenZoom = EScreenZoom.Zoom1x1;
        private Color _backColor = Color.DarkSlateGray;
        private Color _invisibleColor = Color.FromArgb(96, Color.Black);
        private bool _drawInvisibleArea = true;
        private int _invisibleAreaPersent = 5;
        private bool _drawOnPreview;
        private Guid _directSoundDevice = DirectSoundNameTypeConverter._NoSoundGuid;
        private int _zOrderBase;
        private int _zOrderIncrement = 1;
        private bool _debugScript;
        private SolidBrush _invisibleBrush;
        /// <summary>
        /// True between BeginDeserialize(true) and EndDeserialize. It suppresses ProjectChange and
        /// every static event, and it stops Standard from deriving size and rate. Values read from
        /// XML are therefore stored as read, whatever order the properties arrive in.
        /// </summary>
        private bool _deserialize;

        public static ProjectConfig Instance
        {
            get
            {
                // The first access builds an instance with the field defaults above.
                if (instance == null)
                {
                    instance = new ProjectConfig();
                }
                return instance;
            }
        }

        /// <summary>Installs <paramref name="config"/> as the instance (a loaded Config does so).</summary>
        public static void NewProjectConfig(ProjectConfig config)
        {
            if (config != null)
            {
                // Carries the loading flag over, so a config installed mid-load stays silent until
                // EndDeserialize. With no previous instance the flag is false.
                config._deserialize = instance != null && instance._deserialize;
                instance = config;
            }
        }

        /// <summary><paramref name="value"/> snapped to the nearest multiple of <paramref name="grid"/>.</summary>
        public static int round(int value, int grid)
        {
            // A grid of 1 or less means no snapping, and it also keeps a zero grid out of the
            // division below.
            if (grid <= 1)
            {
                return value;
            }
            // Example with grid 8: 13 gives 1.625, rounded to 2, so 16. 12 gives exactly 1.5,
            // which rounds away from zero to 2, so 16; -12 gives -16.
            return (int)Math.Round((double)value / grid, MidpointRounding.AwayFromZero) * grid;
        }

        public void BeginDeserialize(bool deserialize)
        {
            // Passing false clears the flag just as EndDeserialize does.
            _deserialize = deserialize;
        }

        public void EndDeserialize()
        {
            _deserialize = false;
        }

        private void OnChanged()
        {
            if (!_deserialize && ProjectChange != null)
            {
                ProjectChange(this, EventArgs.Empty);
            }
        }

        private void SetScreenSize(Size value)
        {
            // Checked first, so handlers are never offered a zero or negative size.
            if (value.Width <= 0 || value.Height <= 0)
            {
                throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(ProjectConfig), "MustBePositive"));
            }
            // Offered even when the size equals the current one. Standard calls this without
            // comparing, so its handler can still refuse.
            if (!_deserialize && this == instance && CheckScreenSizeEvent != null)
            {
                CheckScreenSizeEvent(this, new ScreenSizeChangedEventArgs(value));
            }
            // Stored even when unchanged, but ScreenSizeChangedEvent is raised only for a real
            // change.
            bool changed = value != _screenSize;
            _screenSize = value;
            if (changed && !_deserialize && this == instance && ScreenSizeChangedEvent != null)
            {
                ScreenSizeChangedEvent(this, new ScreenSizeChangedEventArgs(value));
            }
        }

        [LocDisplayName("ScreenSize", typeof(ProjectConfig)),
        LocDescription("ScreenSizeDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        CustomTVReadOnly,
        SortIndex(1)]
        public Size ScreenSize
        {
            get { return _screenSize; }
            set
            {
                // An equal size returns here, so CheckScreenSizeEvent is not consulted and
                // ProjectChange is not raised.
                if (value == _screenSize)
                {
                    return;
                }
                SetScreenSize(value);
                OnChanged();
            }
        }

        /// <summary>Setting a standard other than Custom sets its screen size and frame rate.</summary>
        [LocDisplayName("Standard", typeof(ProjectConfig)),
        LocDescription("StandardDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        TypeConverter(typeof(PropDispNameWrapper.NameLookupConverter)),
        SortIndex(0)]
        public EStandard Standard
        {
            get { return _standard; }
            set
            {
                if (value == _standard)
                {
                    return;
                }
                // While loading, only the enum is stored. The screen size and frame rate come from
                // their own XML elements instead.
                if (value != EStandard.Custom && !_deserialize)
                {
                    bool pal = value == EStandard.PAL720x576 || value == EStandard.PALHALF352x576;
                    // NTSC720x480 gives width 720 and, not being PAL, height 480 and 30000/1001 ≈
                    // 29.97 fps. Any other non-Custom standard that is not PAL takes 352x480.
                    int width = value == EStandard.PAL720x576 || value == EStandard.NTSC720x480 ? 720 : 352;
                    SetScreenSize(new Size(width, pal ? 576 : 480));
                    // Written straight to the field, with no FrameRate validation or separate
                    // event. The single OnChanged below covers the whole change.
                    _frameRate = pal ? 25 : 30000.0 / 1001;
                }
                // Assigned only after SetScreenSize returns, so a refused size leaves the previous
                // standard in place.
                _standard = value;
                OnChanged();
            }
        }

        [LocDisplayName("FrameRate", typeof(ProjectConfig)),
        LocDescription("FrameRateDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        CustomTVReadOnly,
        SortIndex(2)]
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                // Validated before the equality test, so a non-positive rate always throws, even
                // when it equals the stored one.
                if (value <= 0)
                {
                    throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(ProjectConfig), "MustBePositive"));
                }
                if (value == _frameRate)
                {
                    return;
                }
                _frameRate = value;
                OnChanged();
            }
        }

        [LocDisplayName("Interlaced", typeof(ProjectConfig)),
        LocDescription("InterlacedDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(3)]
        public bool Interlaced
        {
            get { return _interlaced; }
            set
            {
                if (_interlaced.Equals(value))
                {
                    return;
                }
                _interlaced = value;
                OnChanged();
            }
        }

        [LocDisplayName("RenderType", typeof(ProjectConfig)),
        LocDescription("RenderTypeDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        TypeConverter(typeof(PropDispNameWrapper.NameLookupConverter)),
        RenderReadOnly,
        SortIndex(4)]
        public ERenderType RenderType
        {
            get { return _renderType; }
            set
            {
                if (_renderType.Equals(value))
                {
                    return;
                }
                _renderType = value;
                OnChanged();
            }
        }

        [LocDisplayName("GridSize", typeof(ProjectConfig)),
        LocDescription("GridSizeDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(5)]
        public Size GridSize
        {
            get { return _gridSize; }
            set
            {
                // Both sides must be at least 1. round treats a grid of 1 as no snapping.
                if (value.Width <= 0 || value.Height <= 0)
                {
                    throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(ProjectConfig), "MustBePositive"));
                }
                if (value == _gridSize)
                {
                    return;
                }
                _gridSize = value;
                // GridChangedEvent goes out before ProjectChange, so grid listeners have updated
                // when project listeners run.
                if (!_deserialize && this == instance && GridChangedEvent != null)
                {
                    GridChangedEvent(this, new GridChangedEventArgs(value));
                }
                OnChanged();
            }
        }

        [LocDisplayName("DrawGrid", typeof(ProjectConfig)),
        LocDescription("DrawGridDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(6)]
        public bool DrawGrid
        {
            get { return _drawGrid; }
            set
            {
                if (_drawGrid.Equals(value))
                {
                    return;
                }
                _drawGrid = value;
                OnChanged();
            }
        }

        [LocDisplayName("ScreenZoom", typeof(ProjectConfig)),
        LocDescription("ScreenZoomDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        TypeConverter(typeof(PropDispNameWrapper.NameLookupConverter)),
        SortIndex(7)]
        public EScreenZoom ScreenZoom
        {
            get { return _screenZoom; }
            set
            {
                if (value == _screenZoom)
                {
                    return;
                }
                _screenZoom = value;
                // The screen size is unchanged, but the displayed size is not.
                // ScreenSizeChangedEvent is reused with the current size, and CheckScreenSizeEvent
                // is not consulted because the size cannot be refused here.
                if (!_deserialize && this == instance && ScreenSizeChangedEvent != null)
                {
                    ScreenSizeChangedEvent(this, new ScreenSizeChangedEventArgs(_screenSize));
                }
                OnChanged();
            }
        }

        /// <summary>Screen pixels per display pixel.</summary>
        [Browsable(false), XmlIgnore]
        public double Zoom
        {
            // Relies on zoomFactors following the enum order; a new zoom value needs a matching
            // entry there.
            get { return zoomFactors[(int)_screenZoom]; }
        }

        [LocDisplayName("BackColor", typeof(ProjectConfig)),
        LocDescription("BackColorDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        XmlIgnore,
        SortIndex(8)]
        public Color BackColor
        {
            get { return _backColor; }
            set
            {
                if (_backColor.Equals(value))
                {
                    return;
                }
                _backColor = value;
                OnChanged();
            }
        }

        /// <summary>
        /// BackColor is XmlIgnore, so this ARGB integer is what the XML holds, under the BackColor
        /// element name.
        /// </summary>
        [Browsable(false), XmlElement("BackColor")]
        public int BackColorArgb
        {
            get { return _backColor.ToArgb(); }
            // Sets the field directly, with no equality check and no OnChanged, so restoring a
            // color from XML does not mark the project changed.
            set { _backColor = Color.FromArgb(value); }
        }

        [LocDisplayName("DrawInvisibleArea", typeof(ProjectConfig)),
        LocDescription("DrawInvisibleAreaDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(9)]
        public bool DrawInvisibleArea
        {
            get { return _drawInvisibleArea; }
            set
            {
                if (_drawInvisibleArea.Equals(value))
                {
                    return;
                }
                _drawInvisibleArea = value;
                OnChanged();
            }
        }

        [LocDisplayName("InvisibleAreaPersent", typeof(ProjectConfig)),
        LocDescription("InvisibleAreaPersentDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(10)]
        public int InvisibleAreaPersent
        {
            get { return _invisibleAreaPersent; }
            set
            {
                // Allows 0 to 49. That keeps 2 * dy below the height in InvisibleRectangles, so
                // the side bands keep a positive height.
                if (value < 0 || value >= 50)
                {
                    throw new ArgumentOutOfRangeException("InvisibleAreaPersent", value, null);
                }
                if (value == _invisibleAreaPersent)
                {
                    return;
                }
                _invisibleAreaPersent = value;
                OnChanged();
            }
        }

        [LocDisplayName("InvisibleColor", typeof(ProjectConfig)),
        LocDescription("InvisibleColorDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        XmlIgnore,
        SortIndex(11)]
        public Color InvisibleColor
        {
            get { return _invisibleColor; }
            set
            {
                if (_invisibleColor.Equals(value))
                {
                    return;
                }
                _invisibleColor = value;
                OnChanged();
            }
        }

        [Browsable(false), XmlElement("InvisibleColor")]
        public int InvisibleColorArgb
        {
            get { return _invisibleColor.ToArgb(); }
            // ToArgb and FromArgb keep the alpha, so the default color's alpha of 96 survives a
            // save and load.
            set { _invisibleColor = Color.FromArgb(value); }
        }

        /// <summary>Brush of the invisible area, in InvisibleColor.</summary>
        [Browsable(false), XmlIgnore]
        public Brush InvisibleBrush
        {
            get
            {
                // Rebuilt only when InvisibleColor has changed since the last call, so repeated
                // paints reuse one brush.
                if (_invisibleBrush == null || _invisibleBrush.Color != _invisibleColor)
                {
                    _invisibleBrush = new SolidBrush(_invisibleColor);
                }
                return _invisibleBrush;
            }
        }

        /// <summary>The four bands along the screen's edges, InvisibleAreaPersent of its size wide.</summary>
        [Browsable(false), XmlIgnore]
        public Rectangle[] InvisibleRectangles
        {
            get
            {
                // Multiplying before dividing keeps precision. At 720x576 and 5%, dx = 36 and dy =
                // 2880/100 = 28 after integer division.
                int dx = _screenSize.Width * _invisibleAreaPersent / 100;
                int dy = _screenSize.Height * _invisibleAreaPersent / 100;
                int w = _screenSize.Width, h = _screenSize.Height;
                // Order is top, bottom, left, right. The side bands run between the top and bottom
                // ones, so nothing overlaps. At 720x576 and 5%: (0,0,720,28), (0,548,720,28),
                // (0,28,36,520), (684,28,36,520).
                return new Rectangle[]
                {
                    new Rectangle(0, 0, w, dy),
                    new Rectangle(0, h - dy, w, dy),
                    new Rectangle(0, dy, dx, h - 2 * dy),
                    new Rectangle(w - dx, dy, dx, h - 2 * dy)
                };
            }
        }

        [LocDisplayName("DrawOnPreview", typeof(ProjectConfig)),
        LocDescription("DrawOnPreviewDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        SortIndex(12)]
        public bool DrawOnPreview
        {
            get { return _drawOnPreview; }
            set
            {
                if (_drawOnPreview.Equals(value))
                {
                    return;
                }
                _drawOnPreview = value;
                OnChanged();
            }
        }

        [LocDisplayName("DirectSoundDevice", typeof(ProjectConfig)),
        LocDescription("DirectSoundDeviceDescription", typeof(ProjectConfig)),
        LocCategory("DisplayCategoryName", typeof(ProjectConfig)),
        TypeConverter(typeof(DirectSoundNameTypeConverter)),
        SortIndex(13)]
        public Guid DirectSoundDevice
        {
            get { return _directSoundDevice; }
            set
            {
                if (_directSoundDevice.Equals(value))
                {
                    return;
                }
                _directSoundDevice = value;
                OnChanged();
            }
        }

        [LocDisplayName("ZOrderBase", typeof(ProjectConfig)),
        LocDescription("ZOrderBaseDescription", typeof(ProjectConfig)),
        LocCategory("General", typeof(ProjectConfig)),
        SortIndex(14)]
        public int ZOrderBase
        {
            get { return _zOrderBase; }
            set
            {
                if (_zOrderBase.Equals(value))
                {
                    return;
                }
                _zOrderBase = value;
                OnChanged();
            }
        }

        [LocDisplayName("ZOrderIncrement", typeof(ProjectConfig)),
        LocDescription("ZOrderIncrementDescription", typeof(ProjectConfig)),
        LocCategory("General", typeof(ProjectConfig)),
        SortIndex(15)]
        public int ZOrderIncrement
        {
            get { return _zOrderIncrement; }
            set
            {
                if (_zOrderIncrement.Equals(value))
                {
                    return;
                }
                _zOrderIncrement = value;
                OnChanged();
            }
        }

        [LocDisplayName("DebugScript", typeof(ProjectConfig)),
        LocDescription("DebugScriptDescription", typeof(ProjectConfig)),
        LocCategory("General", typeof(ProjectConfig)),
        SortIndex(16)]
        public bool DebugScript
        {
            get { return _debugScript; }
            set
            {
                // Unlike the other settings, this does not call OnChanged, so toggling it never
                // raises ProjectChange.
                bool changed = value != _debugScript;
                _debugScript = value;
                if (changed && !_deserialize && this == instance && DebugScriptChanged != null)
                {
                    DebugScriptChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>Shows the sound device of the preview by name; the empty choice plays no sound.</summary>
    public class DirectSoundNameTypeConverter : TypeConverter
    {
        /// <summary>
        /// The Guid that stands for playing no sound. It is also the default of DirectSoundDevice.
        /// </summary>
        public static readonly Guid _NoSoundGuid = Guid.Empty;

        /// <summary>The sound devices of the machine, with the empty choice first.</summary>
        private static System.Collections.Generic.List<SoftLab.DirectSound.DeviceInformation> Devices()
        {
            var devices = new System.Collections.Generic.List<SoftLab.DirectSound.DeviceInformation>();
            // Placed first so the property grid's list starts with the no-sound entry described by
            // the NoSound resource.
            devices.Add(new SoftLab.DirectSound.DeviceInformation { DriverGuid = _NoSoundGuid, Description = Properties.Resources.NoSound });
            // The machine's devices are enumerated again on every call, so each conversion and
            // drop-down reflects the current devices.
            devices.AddRange(new SoftLab.DirectSound.DevicesCollection());
            return devices;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                // Matches a device description first. Empty text means no sound, and any other
                // text is parsed as a Guid, whose constructor throws FormatException for text that
                // is not one.
                var device = Devices().Find(d => d.Description == text);
                return device != null ? device.DriverGuid : text.Length == 0 ? _NoSoundGuid : new Guid(text);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Guid)
            {
                // A GUID with no current device is shown as its GUID string. ConvertFrom parses
                // that string back, so the stored setting survives while the device is absent.
                var device = Devices().Find(d => d.DriverGuid == (Guid)value);
                return device != null ? device.Description : value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// GetStandardValuesExclusive is not overridden, and the TypeConverter base returns false
        /// for it, so text outside the list is still accepted.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The standard values are GUIDs; the grid shows each one through ConvertTo as its
            // description.
            return new StandardValuesCollection(Devices().ConvertAll(d => d.DriverGuid));
        }
    }
}
