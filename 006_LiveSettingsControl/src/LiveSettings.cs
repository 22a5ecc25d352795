using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using ExtendedInterface.Localization;
namespace LiveSettingsControl
{
    /// <summary>
    /// Signature of handlers for NewRectangleEvent, which is raised when a destination rectangle
    /// inside the region rectangle is requested.
    /// </summary>
    public delegate void NewRectangleHandler(object sender, NewRectangleEventArgs e);
    /// <summary>
    /// Holds one integer per setting in an array indexed by the SettingsType value. The public
    /// properties read and write that array, and the text save/load format uses the enum member
    /// names as keys.
    /// </summary>
    public class LiveSettings
    {
        /// <summary>
        /// The numeric values double as indexes into the settings array, so they must stay
        /// contiguous from 0. Renaming a member changes the key written to and read from settings
        /// text.
        /// </summary>
        private enum SettingsType : byte
        {
            None = 0, BoardNumber = 1, IsOutput = 2, InputLine = 3, AudioLine = 4,
            TransitionTime = 5, LeftOffset = 6, TopOffset = 7, RightOffset = 8,
            BottomOffset = 9, LeftCrop = 10, TopCrop = 11, RightCrop = 12,
            BottomCrop = 13
        }

        /// <summary>
        /// Enum.GetValues returns members sorted by value. Index i therefore matches the element
        /// whose type has value i, which the constructor and the validation loop rely on.
        /// </summary>
        private static readonly Array typesValues = Enum.GetValues(typeof(SettingsType));
        private static readonly int typesCount = typesValues.Length;

        /// <summary>
        /// One setting value plus its type, and a flag telling whether it still holds the default.
        /// </summary>
        private class SettingsElement
        {
            private SettingsType type;
            private int iValue;//Common int-value
            private bool defaultVal = false;//True if element has default value

            public SettingsType ElementType
            {
                get { return type; }
            }
            public int IntValue
            {
                get { return iValue; }
                // Any assignment, even of the default number, clears the default flag.
                set { iValue = value; defaultVal = false; }
            }
            public bool DefaultVal
            {
                get { return defaultVal; }
            }
            /// <summary>
            /// Switches on the element's own type field, not on the parameter. Only BoardNumber has
            /// a non-zero default (1); every other type defaults to 0.
            /// </summary>
            public int GetDefaultValue(SettingsType valType)
            {
                switch (type)
                {
                    case SettingsType.BoardNumber:
                        return 1;
                       
                    case SettingsType.IsOutput:
                        return 0;

                    case SettingsType.InputLine:
                        return 0;

                    case SettingsType.AudioLine:
                        return 0;

                    case SettingsType.TransitionTime:
                        return 0;

                    case SettingsType.LeftOffset:
                        return 0;

                    case SettingsType.TopOffset:
                        return 0;
                        
                    case SettingsType.RightOffset:
                        return 0;
                        
                    case SettingsType.BottomOffset:
                        return 0;
                        
                    case SettingsType.LeftCrop:
                        return 0;
                        
                    case SettingsType.TopCrop:
                        return 0;
                        
                    case SettingsType.RightCrop:
                        return 0;
                        
                    case SettingsType.BottomCrop:
                        return 0;
                        
                    case SettingsType.None:
                        return 0;

                    default:
                        return 0;
                }
            }
            /// <summary>
            /// Must run before the element is used, because it sets the type that GetDefaultValue
            /// and Validate switch on.
            /// </summary>
            public void Init(SettingsType type)
            {
                this.type = type;
                this.iValue = this.GetDefaultValue(type);
                defaultVal = true;
            }
            /// <summary>
            /// Checks the stored value against its allowed range. An out-of-range value is replaced
            /// in place by a fallback and an error text is returned. The result is true only when
            /// no message was produced; None has no rule and always passes.
            /// </summary>
            public bool Validate(out string errMsg)
            {
                errMsg = null;
                int defaultVal = this.GetDefaultValue(this.type);
                switch (type)
                {
                    case SettingsType.BoardNumber:

                        // Boards are numbered 1 to 4, so for example 0 or 5 falls back to board 1.
                        if (iValue < 1 || iValue > 4)//Out of possible range
                        {
                            errMsg = String.Format(Properties.Resources.LoadingErrorBoardNumber, iValue, defaultVal);
                            iValue = defaultVal;
                        }

                        break;
                    case SettingsType.IsOutput:

                        // IsOutput is a 0/1 flag.
                        if(iValue < 0 || iValue > 1)
                        {
                            errMsg = Properties.Resources.LoadingErrorInOut;
                            iValue = 0;
                        }

                        break;
                    case SettingsType.InputLine:

                        // InputLine 0 means the current input, 1 and 2 select line A and B,
                        // matching the VideoSource getter.
                        if (iValue < 0 || iValue > 2)
                        {
                            errMsg = Properties.Resources.LoadingErrorInputLine;
                            iValue = 0;
                        }

                        break;
                    case SettingsType.AudioLine:

                        // Same 0 to 3 range that the AudioLine setter enforces with an exception.
                        if (iValue < 0 || iValue > 3)
                        {
                            errMsg = Properties.Resources.LoadingErrorAudioLine;
                            iValue = defaultVal;
                        }

                        break;

                    case SettingsType.TransitionTime:

                        // Only negatives are rejected here. The 30000 upper bound is applied by
                        // the TransitionTime setter, but load writes the raw value and bypasses
                        // it.
                        if(iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorTransitionTime;
                            iValue = 0;
                        }

                        break;

                    // Offsets and crops are only checked for being non-negative. Their sum against
                    // the region size is checked by the Offsets setter and by the destination
                    // check after loading.
                    case SettingsType.LeftOffset:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorLeftOffset;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.TopOffset:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorTopOffset;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.RightOffset:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorRightOffset;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.BottomOffset:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorBottomOffset;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.LeftCrop:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorLeftCrop;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.TopCrop:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorTopCrop;
                            iValue = 0;
                        }

                        break;

                    case SettingsType.RightCrop:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorRightCrop;
                            iValue = 0;
                        }

                        break;
                    case SettingsType.BottomCrop:

                        if (iValue < 0)
                        {
                            errMsg = Properties.Resources.LoadingErrorBottomCrop;
                            iValue = 0;
                        }

                        break;
                }               
                if(errMsg != null)
                {
                    return false;
                }
                return true;
            }
        }

        private SettingsElement[] settings;
        private LiveSettingsCtrl parent;
        private System.Windows.Forms.PropertyGrid propGrid;
        private object v5DispWrapper;
        private bool _Enabled;

        /// <summary>
        /// Number of board to output video.
        /// To use this control board have to turn fake output on before creating the control.
        /// </summary>
        [LocDisplayName("BoardNumberName", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(1)]//Index for shorting properties to show
        [DefaultValue(typeof(BoardNumbers), "Board1")]
        [LocDescription("BoardNumberDescription", typeof(LiveSettings))]
        public BoardNumbers BoardNumber
        {
            // The enum value is stored as its integer, so the BoardNumbers values must line up with
            // the 1 to 4 range checked in Validate.
            get { return (BoardNumbers)settings[(byte)SettingsType.BoardNumber].IntValue; }
            set { settings[(byte)SettingsType.BoardNumber].IntValue = (int)value; }
        }

        /// <summary>
        /// Video source to select, could be output and any video input.
        /// Use selected video chain to modify current video.
        /// </summary>
        [LocDescription("VideoSourceDescription", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(2)]//Index for shorting properties to show
        [LocDisplayName("VideoSourceName", typeof(LiveSettings))]
        [DefaultValue(typeof(VideoSources), "CurrentInput")]
        public VideoSources VideoSource
        {
            // Output takes priority over the input line. Any InputLine outside 1 or 2 reads as the
            // current input.
            get
            {
                if (IsOutput == 1)
                {
                    return VideoSources.Output;
                }
                switch (InputLine)
                {
                    case 1: return VideoSources.InputLineA;
                    case 2: return VideoSources.InputLineB;
                    default: return VideoSources.CurrentInput;
                }
            }
            set
            {
                // Choosing output also resets InputLine to 0, so a later switch back to an input
                // starts from the current input.
                if (value == VideoSources.Output)
                {
                    IsOutput = 1;
                    InputLine = 0;
                    return;
                }
                // Values not listed here leave both stored fields unchanged.
                switch (value)
                {
                    case VideoSources.CurrentInput:
                        IsOutput = 0;
                        InputLine = 0;
                        break;
                    case VideoSources.InputLineA:
                        IsOutput = 0;
                        InputLine = 1;
                        break;
                    case VideoSources.InputLineB:
                        IsOutput = 0;
                        InputLine = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Calls internally if you've changed IsOutput setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int IsOutput
        {
            get { return settings[(byte)SettingsType.IsOutput].IntValue; }
            set { settings[(byte)SettingsType.IsOutput].IntValue = value; }
        }

        /// <summary>
        /// Calls internally if you've changed InputLine setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int InputLine
        {
            get { return settings[(byte)SettingsType.InputLine].IntValue; }
            set { settings[(byte)SettingsType.InputLine].IntValue = value; }
        }

        /// <summary>
        /// Selects audio chain for mixing.
        /// Selected audio chain will playback with current video automatically.
        /// You don't need to unmute it in Audio Control.
        /// </summary>
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(3)]//Index for shorting properties to show
        [LocDisplayName("AudioLineNumbersName", typeof(LiveSettings))]
        [DefaultValue(typeof(AudioLineNumbers), "Line1")]
        [LocDescription("AudioLineNumbersDescription", typeof(LiveSettings))]
        public AudioLineNumbers AudioLineNumber
        {
            get
            {
                // A stored 0 is shown as Line1, so the grid never displays a line for 0. Setting
                // Line1 back stores the enum's own integer value.
                if(AudioLine == 0)
                {
                    return AudioLineNumbers.Line1;
                }
                return (AudioLineNumbers)AudioLine;
            }
            set { AudioLine = (int)value; }
        }

        /// <summary>
        /// Calls internally if you've changed AudioLine setting, don't use it directly.
        /// </summary>
        [Browsable(false)]
        public int AudioLine
        {
            get { return settings[(byte)SettingsType.AudioLine].IntValue; }
            set
            {
                // Direct writes are range-checked with an exception, while values loaded from text
                // are range-checked by Validate.
                if (value < 0 || value > 3)
                {
                    throw new ArgumentOutOfRangeException("AudioLine");
                }
                settings[(byte)SettingsType.AudioLine].IntValue = value;
            }
        }

        /// <summary>
        /// Make transition with specified time in milliseconds after change source.
        /// </summary>
        [DefaultValue(0)]
        [LocDescription("TransitionTimeDescription", typeof(LiveSettings))]
        [LocDisplayName("TransitionTimeName", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(4)]//Index for shorting properties to show
        public int TransitionTime
        {
            get { return settings[(byte)SettingsType.TransitionTime].IntValue; }
            set
            {
                // Clamped to 0 to 30000 milliseconds, so for example -5 becomes 0 and 45000
                // becomes 30000.
                int val = Math.Max(value, 0);
                val = Math.Min(val, 30000);
                settings[(byte)SettingsType.TransitionTime].IntValue = val;
                // The parent is only pushed the new duration while the control is enabled. When it
                // is enabled later, the Enabled setter resynchronises it.
                if(Enabled && parent != null)
                {
                    parent.Duration = val;
                }
            }
        }

        /// <summary>
        /// Use following properties for change video position 
        /// </summary>
        [LocDisplayName("OffsetsName", typeof(LiveSettings))]
        [LocDescription("OffsetsDescription", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(5)]//Index for shorting properties to show
        public FourIntsNameWrapper OffsetsNamed
        {
            // A new wrapper is returned on every read. Editing happens through the grid creating a
            // new value and assigning it back through the setter.
            get { return new FourIntsNameWrapper(this.Offsets); }
            set{ Offsets = (FourInts)value.Unwrap; }
        }

        /// <summary>
        /// Alternative for using it in desigher and save to file
        /// </summary>
        [Browsable(false)]
        public FourInts Offsets
        {
            get { return new FourInts(LeftOffset, TopOffset, RightOffset, BottomOffset); }
            // All four offsets are accepted or rejected together. Each must be non-negative, and
            // opposite pairs must fit the region. Example: a region 720 wide allows Left 100 with
            // Right 620, but not Right 621. This needs the parent set, because it reads
            // parent.RegionRectangle.
            set
            {
                FourInts val = value;
                if (val.Left >= 0 && val.Top >= 0 && val.Bottom >= 0 && val.Right >= 0
                    && val.Left + val.Right <= parent.RegionRectangle.Width
                    && val.Top + val.Bottom <= parent.RegionRectangle.Height)
                {
                    settings[(byte)SettingsType.LeftOffset].IntValue = val.Left;
                    settings[(byte)SettingsType.TopOffset].IntValue = val.Top;
                    settings[(byte)SettingsType.RightOffset].IntValue = val.Right;
                    settings[(byte)SettingsType.BottomOffset].IntValue = val.Bottom;
                    // The view is only refreshed while enabled. Otherwise the values are stored
                    // and applied when Enabled is set.
                    if(Enabled)
                    {
                        parent.UpdateDestination(false); 
                        parent.Invalidate();
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Calls internally if you've changed TransitionOffsetLeft setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int LeftOffset
        {
            // Read-only. Offsets can only change through Offsets or through loading text.
            get { return settings[(byte)SettingsType.LeftOffset].IntValue; }
            
        }

        /// <summary>
        /// Calls internally if you've changed TransitionOffsetTop setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int TopOffset
        {
            get { return settings[(byte)SettingsType.TopOffset].IntValue; }
            
        }

        /// <summary>
        /// Calls internally if you've changed TransitionOffsetRight setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int RightOffset
        {
            get { return settings[(byte)SettingsType.RightOffset].IntValue; }
            
        }

        /// <summary>
        /// Calls internally if you've changed TransitionOffsetBottom setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int BottomOffset
        {
            get { return settings[(byte)SettingsType.BottomOffset].IntValue; }
            
        }

        /// <summary>
        /// Use following properties for crop video 
        /// </summary>
        [LocDisplayName("CropsName", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(6)]//Index for shorting properties to show
        [LocDescription("CropsDescription", typeof(LiveSettings))]
        public FourIntsNameWrapper Crops
        {
            get { return new FourIntsNameWrapper(new FourInts(LeftCrop, TopCrop, RightCrop, BottomCrop)); }
            // Only negatives are rejected. Unlike the offsets, the crops are not checked against
            // any size and cause no redraw here.
            set
            {
                FourInts val = (FourInts)value.Unwrap;
                if (val.Left >= 0 && val.Top >= 0 && val.Bottom >= 0 && val.Right >= 0)
                {
                    LeftCrop = val.Left;
                    TopCrop = val.Top;
                    RightCrop = val.Right;
                    BottomCrop = val.Bottom;
                    
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Calls internally if you've changed LeftCrop setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int LeftCrop
        {
            get
            {
                return settings[(byte)SettingsType.LeftCrop].IntValue;
            }
            set
            {
                settings[(byte)SettingsType.LeftCrop].IntValue = value;
                
            }
        }

        /// <summary>
        /// Calls internally if you've changed TopCrop setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int TopCrop
        {
            get
            {
                return settings[(byte)SettingsType.TopCrop].IntValue;
            }
            set
            {
                settings[(byte)SettingsType.TopCrop].IntValue = value;
                
            }
        }

        /// <summary>
        /// Calls internally if you've changed RightCrop setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int RightCrop
        {
            get
            {
                return settings[(byte)SettingsType.RightCrop].IntValue;
            }
            set
            {
                settings[(byte)SettingsType.RightCrop].IntValue = value;
                
            }
            
        }

        /// <summary>
        /// Calls internally if you've changed BottomCrop setting, don't use it directly
        /// </summary>
        [Browsable(false)]
        public int BottomCrop
        {
            get
            {
                return settings[(byte)SettingsType.BottomCrop].IntValue;
            }
            set
            {
                settings[(byte)SettingsType.BottomCrop].IntValue = value;
                
            }
        }

        [LocDescription("SourceRectangleDescription", typeof(LiveSettings))]
        [LocDisplayName("SourceRectangleName", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(7)]//Index for shorting properties to show
        public LocRectangle LocSourceRectangle
        {
            get { return new LocRectangle(this.SourceRectangle); }
        }

        /// <summary>
        /// Not settable -- depend on console control dimensions inside its owner,
        /// have to be integers, sizes less than 720 by 576.
        /// </summary>
        [Browsable(false)]
        public Rectangle SourceRectangle
        {
            // Comes straight from the parent, so the parent must be set before this is read.
            get { return parent.SourceRectangle; }
        }

        /// <summary>
        /// Settable, have to lie inside the region rectangle.
        /// </summary>
        [LocDescription("DestinationRectangleDescription", typeof(LiveSettings))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(8)]//Index for shorting properties to show
        [LocDisplayName("DestinationRectangleName", typeof(LiveSettings))]
        public LocRectangle LocDestinationRectangle
        {
            get { return new LocRectangle(this.DestinationRectangle); }
            set { DestinationRectangle = new Rectangle(value.X, value.Y, value.Width, value.Height); }
        }

        /// <summary>
        /// Alternative for using it in desigher and save to file
        /// </summary>
        [Browsable(false)]
        public Rectangle DestinationRectangle
        {
            // The destination is the region shrunk by the offsets. Example: with a region of
            // 0,0,720,576 and offsets 10,20,30,40, the result is the rectangle from 10,20 to
            // 690,536.
            get { Rectangle r = parent.RegionRectangle; return Rectangle.FromLTRB(r.Left + LeftOffset, r.Top + TopOffset, r.Right - RightOffset, r.Bottom - BottomOffset); }
            set
            {
                // Intersect returns the value unchanged only when it lies fully inside the region.
                // Otherwise the request is dropped silently. The offsets are not changed here;
                // only the static event is raised.
                if(Rectangle.Intersect(value, parent.RegionRectangle) == value)
                {
                    if (NewRectangleEvent != null)
                    {
                        NewRectangleEvent(this, new NewRectangleEventArgs(value));
                    }
                }
            }
        }
        /// <summary>
        /// Occurs when [show new rectangle].
        /// </summary>
        public static event NewRectangleHandler NewRectangleEvent;

        public LiveSettings(LiveSettingsCtrl parent)
        {
            // One element per enum member, each initialised with its own type so that index equals
            // type value.
            settings = new SettingsElement[typesCount];
            //Init each setting with default values
            for(int i = 0; i < typesValues.Length; ++i)
            {
                settings[i] = new SettingsElement();
                settings[i].Init((SettingsType)typesValues.GetValue(i));
            }
            // Enabled is set while parent is still null. This works only because assigning false
            // skips the parent calls.
            this.Enabled = false;
            this.parent = parent;
        }

        /// <summary>
        /// The wrapper is created once and reused, so the grid always shows the same object for
        /// this instance.
        /// </summary>
        private object GetCurrentSettings()
        {
            if (v5DispWrapper == null)
            {
                v5DispWrapper = new ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.PropDispNameWrapper(this);
            }
            return v5DispWrapper;
        }
        
        /// <summary>
        /// If true then live settings control is enabled
        /// </summary>
        [Browsable(false)]
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Enabling pushes destination, duration and a redraw to the parent. It needs a
                // non-null parent, and it re-applies values that were stored while disabled.
                _Enabled = value;
                if (_Enabled)
                {
                    //After Init we have to make revalidation of values for LiveSettingsCtrl
                    parent.UpdateDestination(true);
                    parent.UpdateDuration();
                    parent.Invalidate();
                }
            }
        }

        public void SetView(System.Windows.Forms.PropertyGrid view)
        {
            this.propGrid = view;
            view.SelectedObject = this.GetCurrentSettings();
        }

        /// <summary>
        /// Saves current console settings to the text file using given TextWriter.
        /// </summary>
        /// <param name="writer">Destination of the current settings</param>
        public void SaveToText(TextWriter writer)
        {
            // Each line is written as "Name = value" using the enum member name, which is the form
            // LoadFromText parses.
            writer.WriteLine("{0} = {1}", SettingsType.BoardNumber, (int)this.BoardNumber);
            writer.WriteLine("{0} = {1}", SettingsType.IsOutput, this.IsOutput);
            // InputLine only matters when not in output mode, so it is written only then. On
            // loading, a missing key keeps the current value.
            if(IsOutput == 0)
            {
                writer.WriteLine("{0} = {1}", SettingsType.InputLine, this.InputLine);
            }
            // A 0 audio line is left out, because it reads the same as Line1.
            if(AudioLine != 0)
            {
                writer.WriteLine("{0} = {1}", SettingsType.AudioLine, this.AudioLine);
            }
            writer.WriteLine("{0} = {1}", SettingsType.TransitionTime, this.TransitionTime);
            writer.WriteLine("{0} = {1}", SettingsType.LeftOffset, this.LeftOffset);
            writer.WriteLine("{0} = {1}", SettingsType.TopOffset, this.TopOffset);
            writer.WriteLine("{0} = {1}", SettingsType.RightOffset, this.RightOffset);
            writer.WriteLine("{0} = {1}", SettingsType.BottomOffset, this.BottomOffset);

            writer.WriteLine("{0} = {1}", SettingsType.LeftCrop, this.LeftCrop);
            writer.WriteLine("{0} = {1}", SettingsType.TopCrop, this.TopCrop);
            writer.WriteLine("{0} = {1}", SettingsType.RightCrop, this.RightCrop);
            writer.WriteLine("{0} = {1}", SettingsType.BottomCrop, this.BottomCrop);
        }

        /// <summary>
        /// Attempts to load settings of account for console control
        /// </summary>
        /// <param name="reader">Source of data</param>
        /// <param name="errorMessage">Error message which contains the reason of the load failure</param>
        public void LoadFromText(TextReader reader, out string errorMessage)
        {
            // Errors are collected rather than thrown. Every line is attempted, and the message
            // lists all failures separated by newlines.
            string errMsg = "";
            // A 0 audio line is not written by SaveToText, so a missing AudioLine key means 0.
            settings[(byte)SettingsType.AudioLine].Init(SettingsType.AudioLine);
            for (string row = null; (row = reader.ReadLine()) != null; )
            {
                try
                {
                    // Splits on every '='. A line with no '=' makes tmp[1] throw, which is caught
                    // and added as an error. Text after a second '=' is ignored.
                    string[] tmp = row.Split('=');
                    for (int i = 0; i < tmp.Length; ++i)
                    {
                        tmp[i] = tmp[i].Trim();
                    }

                    // Only exact member names are handled. Unknown keys are skipped without an
                    // error. A numeric key such as "3" also passes, because IsDefined and Parse
                    // accept the underlying value.
                    if (Enum.IsDefined(typeof(SettingsType), tmp[0]))
                    {
                        SettingsType st = (SettingsType)Enum.Parse(typeof(SettingsType), tmp[0]);
                        int value = int.Parse(tmp[1]);
                        // This is a raw write through IntValue, with no range check. Out-of-range
                        // values are caught in the validation pass below. A repeated key keeps the
                        // last value.
                        settings[(byte)st].IntValue = value;
                    }
                }
                catch (Exception ex)
                {
                    errMsg += ex.Message + "\n";
                }
            }
            reader = null;
            // Every setting is validated, even ones missing from the text. Invalid values are
            // reset to a fallback while their messages are still collected.
            for (int i = 0; i < typesValues.Length; ++i)
            {
                string curMsg;
                try
                {
                    if (!settings[i].Validate(out curMsg))
                    {
                        errMsg += curMsg + "\n";
                    }
                }
                catch (Exception ex)
                {
                    errMsg += ex.Message + "\n";
                }
            }
            // Negative width or height means the offsets exceed the region. This is only reported;
            // the offsets are kept as loaded. It needs the parent set.
            Rectangle dest = DestinationRectangle;
            if (dest.Height < 0 || dest.Width < 0)
            {
                errMsg += Properties.Resources.LoadingErrorDestination + "\n";
            }
            // A null errorMessage means success. Any collected text means at least one problem.
            if (errMsg == "")
            {
                errorMessage = null;
            }
            else
            {
                errorMessage = errMsg;
            }
        }
    }

    /// <summary>
    /// Class converter for displaying rectangle (Left, Top, Right, Bottom) and updating value
    /// </summary>
    public class FourIntsConverter : ExpandableObjectConverter
    {

        /// <summary>
        /// Lets the grid rebuild a FourInts from its sub-property values through CreateInstance.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// When overridden in a derived class, re-creates an <see cref="T:System.Object"/> given a set of property values for the object.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="propertyValues">An <see cref="T:System.Collections.IDictionary"/> of new property values.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> representing the given <see cref="T:System.Collections.IDictionary"/>.
        /// </returns>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // Needs int values under the keys Left, Top, Right and Bottom. A missing key or a
            // non-int value throws.
            return new FourInts((int)propertyValues["Left"], (int)propertyValues["Top"], (int)propertyValues["Right"], (int)propertyValues["Bottom"]);
        }

        /// <summary>
        /// When overridden in a derived class, returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(String))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// When overridden in a derived class, converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"/> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"/> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that represents the converted value.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            FourInts retVal = null;
            string val = value as String;
            if (val != null)
            {
                try
                {
                    // Expects exactly four comma-separated integers in the order Left, Top, Right,
                    // Bottom, such as "1, 2, 3, 4". Convert.ToInt32 accepts surrounding spaces.
                    string[] valStrings = val.Split(',');
                    if (valStrings.Length != 4)
                    {
                        throw new ArgumentException(String.Format(Properties.Resources.WrongFormatMessage, val,
                            Properties.Resources.FourIntsFormat));
                    }
                    retVal = new FourInts(Convert.ToInt32(valStrings[0]), Convert.ToInt32(valStrings[1]),
                        Convert.ToInt32(valStrings[2]), Convert.ToInt32(valStrings[3]));
                }
                catch (FormatException)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.WrongFormatMessage, val,
                        Properties.Resources.FourIntsFormat));
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
            return retVal;
        }

        /// <summary>
        /// When overridden in a derived class, converts the given object to another type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"/> to convert the <paramref name="value"/> parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            FourInts fourInts = value as FourInts;
            if (fourInts != null && destinationType == typeof(string))
            {
                // Writes the same order that ConvertFrom reads, so the text round-trips.
                return String.Format("{0}, {1}, {2}, {3}", fourInts.Left, fourInts.Top, fourInts.Right,
                    fourInts.Bottom);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Wrapper for class that contains name displaying localization
    /// </summary>
    [TypeConverter(typeof(FourIntsNWConverter))]
    public class FourIntsNameWrapper : ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.PropDispNameWrapper
    {
        public FourIntsNameWrapper(FourInts fi)
            : base(fi)
        {
            //Nothing to do here
        }
    }

    /// <summary>
    /// TypeConverter for localization name displaying
    /// </summary>
    public class FourIntsNWConverter : System.ComponentModel.ExpandableObjectConverter
    {
        /// <summary>
        /// Every call is delegated to a shared FourIntsConverter. The wrapper adds only the
        /// localized names around the same text format.
        /// </summary>
        private static FourIntsConverter fic = new FourIntsConverter();
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// When overridden in a derived class, re-creates an <see cref="T:System.Object"/> given a set of property values for the object.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="propertyValues">An <see cref="T:System.Collections.IDictionary"/> of new property values.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> representing the given <see cref="T:System.Collections.IDictionary"/>.
        /// </returns>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            return new FourIntsNameWrapper((FourInts)fic.CreateInstance(context, propertyValues));
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return fic.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Non-FourInts results, such as those from the base conversion of non-string input,
            // are returned unwrapped.
            object val = fic.ConvertFrom(context, culture, value);
            FourInts fourInts = val as FourInts;
            if (fourInts != null)
            {
                return new FourIntsNameWrapper(fourInts);
            }
            return val;
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is FourIntsNameWrapper)
            {
                // Unwraps before delegating, because the inner converter only formats FourInts.
                return fic.ConvertTo(context, culture, (FourInts)((FourIntsNameWrapper)value).Unwrap, destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
