/*
 * A small tool-window pop-up that lets the user pick a decimal value with a slider, shows the
 * value next to it, and closes itself when it loses activation or is clicked outside. The double
 * range and value are mapped onto the integer trackbar by multiplying by FractionalPart, and
 * RefreshRange redoes that mapping whenever Minimum, Maximum or Precision changes. BeginInit and
 * EndInit suspend the range checks so those properties can be set in any order. Dragging the
 * slider raises ValueChanged, but setting Value in code does not.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

namespace PritaRo.TitleProperties
{
	/// <summary>
	/// A trackbar containing a trackbar and value edit field
	/// </summary>
	public class TrackBarExDouble : System.Windows.Forms.Form
	{
		private double _value;
		private double _minimum;
		private double _maximum=10.0;
		private const int WM_NCACTIVATE = 0x086;
		private uint _precision=1;
		private bool _initState;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.TextBox valStrEdit;
		internal System.Windows.Forms.Button buttonOk;
		private bool _captureInternal;
		private System.Windows.Forms.Timer timer1;

		private System.ComponentModel.IContainer components;

		public TrackBarExDouble()
		{
			InitializeComponent();
			RefreshRange();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Code Added

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.valStrEdit = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBar1
			// 
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar1.AutoSize = false;
			this.trackBar1.Location = new System.Drawing.Point(4, 3);
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Size = new System.Drawing.Size(154, 18);
			this.trackBar1.TabIndex = 0;
			this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
			// 
			// valStrEdit
			// 
			this.valStrEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.valStrEdit.AutoSize = false;
			this.valStrEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.valStrEdit.HideSelection = false;
			this.valStrEdit.Location = new System.Drawing.Point(162, 5);
			this.valStrEdit.Name = "valStrEdit";
			this.valStrEdit.ReadOnly = true;
			this.valStrEdit.Size = new System.Drawing.Size(30, 14);
			this.valStrEdit.TabIndex = 1;
			this.valStrEdit.Text = "5.0";
			this.valStrEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOk.Location = new System.Drawing.Point(194, 3);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(27, 18);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "ok";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// TrackBarExDouble
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(224, 24);
			this.ControlBox = false;
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.valStrEdit);
			this.Controls.Add(this.trackBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrackBarExDouble";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TrackBarExDouble_MouseDown);
			this.Load += new System.EventHandler(this.TrackBarExDouble_Load);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TrackBarExDouble_MouseMove);
			this.MouseEnter += new System.EventHandler(this.TrackBarExDouble_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.TrackBarExDouble_MouseLeave);
			this.Deactivate += new System.EventHandler(this.TrackBarExDouble_Deactivate);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);
		}

		public double Value
		{
			get
			{
				return _value;
			}

			set
			{
				if(value<Minimum||value>Maximum)
				{
					if(!_initState)
						throw new System.ArgumentOutOfRangeException();
				}

				// Rounds to Precision decimals before mapping; with Precision 1, FractionalPart is
				// 10, so 3.27 becomes 3.3 and trackbar position 33.
				_value=Math.Round(value,(int)Precision);
				if(_initState)
					return;
				trackBar1.Value=(int)(_value*FractionalPart);
				valStrEdit.Text = _value.ToString();
				this.Refresh();
			}
		}

		public double Minimum
		{
			get
			{
				return _minimum;
			}

			set
			{
				// Between BeginInit and EndInit this check is skipped, so Minimum may be set above
				// the old Maximum, and EndInit validates the final pair.
				if(value>Maximum && !_initState)
					throw new ArgumentException("Internal error: MinMaxProblem in TrackBarExDouble");

				_minimum=value;
				RefreshRange();
			}
		}

		public double Maximum
		{
			get
			{
				return _maximum;
			}

			set
			{
				if(value<Minimum && !_initState)
					throw new ArgumentException("Internal error: MinMaxProblem in TrackBarExDouble");

				_maximum=value;
				RefreshRange();
			}
		}

		public uint Precision
		{
			get
			{
				return _precision;
			}

			set
			{
				_precision=value;
				RefreshRange();
			}
		}

		public double FractionalPart
		{
			get
			{
				return Math.Pow(10, Precision);
			}
		}

		public void BeginInit()
		{
			_initState=true;
		}

		public void EndInit()
		{
			_initState=false;
			RefreshRange();
		}

		protected void ValidateRange()
		{
			if(Minimum>Maximum)
				throw new ArgumentException("Internal error: MinMaxProblem in TrackBarExDouble");
		}

		protected void RefreshRange()
		{
			// Skipped while initializing; EndInit calls it once with the final settings.
			if(_initState)
				return;

			ValidateRange();

			// Clamps to the int range before the cast because the trackbar only holds int
			// positions.
			trackBar1.Minimum = (int) Math.Max(Int32.MinValue, Minimum * FractionalPart );
			trackBar1.Maximum = (int) Math.Min(Int32.MaxValue, Maximum * FractionalPart );

			// The page step is at least one whole unit or a tenth of the span; a range of 0 to 10
			// at Precision 1 gives positions 0 to 100, LargeChange 10 and a tick every 10.
			trackBar1.LargeChange = Math.Max((int)FractionalPart, (trackBar1.Maximum - trackBar1.Minimum)/10 );
			trackBar1.SmallChange = 1;

			trackBar1.TickFrequency = (int) FractionalPart;
			// Clamps the current value into the new range through the setter, which also moves the
			// thumb and updates the text.
			Value = Math.Min(Math.Max(_value, Minimum), Maximum);
		}

		private void trackBar1_Scroll(object sender, System.EventArgs e)
		{
			// Derives the value from the thumb position, so position 37 gives 3.7 at Precision 1;
			// only this path raises ValueChanged.
			_value=trackBar1.Value / FractionalPart;
			valStrEdit.Text=_value.ToString();

			if(ValueChanged!=null)
				ValueChanged(this, e);
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			if (Parent != null)
			{
				Parent.Refresh();
			}

			Close();
		}

		private void TrackBarExDouble_Leave(object sender, System.EventArgs e)
		{
			buttonOk_Click(this, new EventArgs());
		}

		private void TrackBarExDouble_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point pt = new Point(e.X, e.Y);
			// While capture is set, clicks outside the form also arrive here; e is in client
			// coordinates, so it is converted to screen coordinates before comparing with Bounds.
			if (!Bounds.Contains(PointToScreen(pt)))
				buttonOk_Click (this, new EventArgs());
		}

		private void TrackBarExDouble_Deactivate(object sender, System.EventArgs e)
		{
			buttonOk_Click(this, new EventArgs());
		

		}
		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		protected override void WndProc(ref Message msg)
		{
			int m = msg.Msg;

			// WM_NCACTIVATE with a zero WParam means the window is being drawn as inactive, so the
			// pop-up closes; the message still goes on to base handling.
			if (m == WM_NCACTIVATE &&  (int) msg.WParam == 0)
			{
				buttonOk_Click(this, new EventArgs());
			}

			base.WndProc (ref msg);
		}
 
		protected bool CaptureInternal 
		{
			get 
			{
				return _captureInternal;
			}
			set 
			{
				// Sets the form's mouse capture and the flag together so they stay in step.
				Capture = _captureInternal = value ; 
			}
		}

		private void TrackBarExDouble_MouseEnter(object sender, System.EventArgs e)
		{
			// Releases capture while the cursor is inside so the child controls get normal mouse
			// input.
			CaptureInternal = false;
		}

		private void TrackBarExDouble_MouseLeave(object sender, System.EventArgs e)
		{
			// Captures again only when the cursor has really left the client area, so an outside
			// click reaches MouseDown and closes the form.
			if(!RectangleToScreen(ClientRectangle).Contains(Cursor.Position))
				CaptureInternal = true;
		}

		private void TrackBarExDouble_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(RectangleToScreen(ClientRectangle).Contains(Cursor.Position) && CaptureInternal)
				CaptureInternal = false;
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// On each tick, releases capture if the cursor is back inside while captured, the same
			// check that MouseMove makes.
			if(RectangleToScreen(ClientRectangle).Contains(Cursor.Position) && CaptureInternal)
				CaptureInternal = false;
		}

		private void TrackBarExDouble_Load(object sender, System.EventArgs e)
		{
			// Capture starts on, so a first click outside the form closes the pop-up.
			CaptureInternal = true ; 
		}


		#endregion
			
		public event System.EventHandler ValueChanged;
	}
}
