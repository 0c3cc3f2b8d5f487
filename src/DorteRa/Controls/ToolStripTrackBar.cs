using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DorteRa.Controls
{
	/// <summary>
	/// ToolStripに置けるTrackBar。Valueはデータバインディングできる
	/// </summary>
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
	public class ToolStripTrackBar : ToolStripControlHost, IBindableComponent
	{
		bool _spring = false;
		BindingContext _bindingContext;
		ControlBindingsCollection _dataBindings;

		/// <summary>
		/// Valueが変わったときに発生する。Valueのデータバインディングはこのイベントで値を書き戻す
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// BindingContextが変わったときに発生する
		/// </summary>
		public event EventHandler BindingContextChanged;

		/// <summary>
		/// ToolStripTrackBarクラスの新しいインスタンスを初期化する
		/// </summary>
		public ToolStripTrackBar()
			: base(CreateTrackBar())
		{
			// When the base class passes a bar event on, this item's event runs first and sets the
			// flag. The TrackBar_* handlers then see the flag and don't raise the event a second
			// time.
			this.Click += delegate { this._clickRaised = true; };
			this.MouseDown += delegate { this._mouseDownRaised = true; };
			this.MouseUp += delegate { this._mouseUpRaised = true; };
		}

		static Control CreateTrackBar()
		{
			// No ticks and no automatic height, so the bar fits a tool strip row.
			TrackBar bar = new TrackBar();
			bar.AutoSize = false;
			bar.TickStyle = TickStyle.None;
			bar.Minimum = 0;
			bar.Maximum = 100;
			bar.SmallChange = 1;
			bar.LargeChange = 10;
			bar.Size = new Size(104, 22);
			return bar;
		}

		/// <summary>
		/// 中のTrackBar
		/// </summary>
		[Browsable(false)]
		public TrackBar TrackBar
		{
			get { return (TrackBar)this.Control; }
		}

		/// <summary>
		/// 位置。MinimumからMaximumの範囲に収める
		/// </summary>
		[Category("ToolStripTrackBar"), DefaultValue(0), Bindable(true)]
		public int Value
		{
			get { return this.TrackBar.Value; }
			// TrackBar.Value throws outside Minimum..Maximum, so the value is clamped instead.
			// With 0..100, 150 becomes 100 and -5 becomes 0.
			set { this.TrackBar.Value = Math.Max(this.TrackBar.Minimum, Math.Min(this.TrackBar.Maximum, value)); }
		}

		/// <summary>
		/// 最小値
		/// </summary>
		[Category("ToolStripTrackBar"), DefaultValue(0)]
		public int Minimum
		{
			get { return this.TrackBar.Minimum; }
			set { this.TrackBar.Minimum = value; }
		}

		/// <summary>
		/// 最大値
		/// </summary>
		[Category("ToolStripTrackBar"), DefaultValue(100)]
		public int Maximum
		{
			get { return this.TrackBar.Maximum; }
			set { this.TrackBar.Maximum = value; }
		}

		/// <summary>
		/// ToolStripの残りの幅いっぱいに広げる
		/// </summary>
		[Category("ToolStripTrackBar"), DefaultValue(false)]
		public bool Spring
		{
			get { return this._spring; }
			set
			{
				if (this._spring == value) return;
				this._spring = value;
				// Layout asks GetPreferredSize again, and that is where the spring width is worked
				// out.
				if (this.Owner != null) this.Owner.PerformLayout();
			}
		}

		public override Size GetPreferredSize(Size constrainingSize)
		{
			Size size = base.GetPreferredSize(constrainingSize);
			ToolStrip owner = this.Owner;
			// Spring applies only to a horizontal strip, with this item on it and not in the
			// overflow. Otherwise the base size is used.
			if (!this._spring || owner == null || this.IsOnOverflow || owner.Orientation != Orientation.Horizontal)
				return size;

			// The width left after every other item on the strip, the grip and the overflow
			// button.
			int width = owner.DisplayRectangle.Width;
			if (owner.OverflowButton.Visible)
				width -= owner.OverflowButton.Width + owner.OverflowButton.Margin.Horizontal;
			int springCount = 0;
			foreach (ToolStripItem item in owner.Items)
			{
				// Items in the overflow or not available take no room on the row.
				if (item.IsOnOverflow || !item.Available) continue;
				ToolStripTrackBar bar = item as ToolStripTrackBar;
				if (bar != null && bar.Spring)
				{
					springCount++;
					// Spring bars count only their margins, since their own width is what is being
					// worked out.
					width -= item.Margin.Horizontal;
					continue;
				}
				width -= item.Width + item.Margin.Horizontal;
			}
			// For example: the strip is 400 wide with no overflow button, the other items take 150
			// with margins, and two spring bars have margins of 6 each. That leaves 400-150-12 =
			// 238, so each bar gets 119.
			if (springCount > 1) width /= springCount;
			// The width never drops below the control's minimum width, or 20 when none is set,
			// even when the row is already full.
			size.Width = Math.Max(width, this.Control.MinimumSize.Width > 0 ? this.Control.MinimumSize.Width : 20);
			return size;
		}

		// Set while the base class passes an event of the bar on to this item.
		bool _clickRaised;
		bool _mouseDownRaised;
		bool _mouseUpRaised;

		protected override void OnSubscribeControlEvents(Control control)
		{
			// The base subscribes first, so its forwarding handlers run before the ones added
			// here.
			base.OnSubscribeControlEvents(control);
			control.Click += this.TrackBar_Click;
			control.MouseDown += this.TrackBar_MouseDown;
			control.MouseUp += this.TrackBar_MouseUp;
			((TrackBar)control).ValueChanged += this.TrackBar_ValueChanged;
		}

		protected override void OnUnsubscribeControlEvents(Control control)
		{
			base.OnUnsubscribeControlEvents(control);
			control.Click -= this.TrackBar_Click;
			control.MouseDown -= this.TrackBar_MouseDown;
			control.MouseUp -= this.TrackBar_MouseUp;
			((TrackBar)control).ValueChanged -= this.TrackBar_ValueChanged;
		}

		// Some ToolStripControlHost implementations (Mono's) do not pass the mouse events of the
		// hosted control on; these handlers run after the base class ones and raise the event
		// of this item only when the base class did not.
		void TrackBar_Click(object sender, EventArgs e)
		{
			if (!this._clickRaised) this.OnClick(e);
			// The flag is cleared after every event, so the next event starts without it.
			this._clickRaised = false;
		}

		void TrackBar_MouseDown(object sender, MouseEventArgs e)
		{
			if (!this._mouseDownRaised) this.OnMouseDown(e);
			this._mouseDownRaised = false;
		}

		void TrackBar_MouseUp(object sender, MouseEventArgs e)
		{
			if (!this._mouseUpRaised) this.OnMouseUp(e);
			this._mouseUpRaised = false;
		}

		/// <summary>
		/// Data binding on Value listens for an event named ValueChanged, so renaming that event
		/// stops the value being written back.
		/// </summary>
		void TrackBar_ValueChanged(object sender, EventArgs e)
		{
			this.OnValueChanged(e);
		}

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (this.ValueChanged != null)
				this.ValueChanged(this, e);
		}

		#region IBindableComponent

		/// <summary>
		/// データバインディング。BindingContextは設定しなければ親のToolStripのもの
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BindingContext BindingContext
		{
			get
			{
				if (this._bindingContext != null) return this._bindingContext;
				return this.Owner != null ? this.Owner.BindingContext : null;
			}
			set
			{
				if (this._bindingContext == value) return;
				this._bindingContext = value;
				this.OnBindingContextChanged(EventArgs.Empty);
			}
		}

		[ParenthesizePropertyName(true), RefreshProperties(RefreshProperties.All), Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ControlBindingsCollection DataBindings
		{
			get
			{
				if (this._dataBindings == null)
					this._dataBindings = new ControlBindingsCollection(this);
				return this._dataBindings;
			}
		}

		protected virtual void OnBindingContextChanged(EventArgs e)
		{
			if (this._dataBindings != null)
			{
				BindingContext context = this.BindingContext;
				foreach (Binding binding in this._dataBindings)
				{
					System.Windows.Forms.BindingContext.UpdateBinding(context, binding);
				}
			}
			if (this.BindingContextChanged != null)
				this.BindingContextChanged(this, e);
		}

		protected override void OnOwnerChanged(EventArgs e)
		{
			base.OnOwnerChanged(e);
			// As with the button, an unset context follows the owner, so an owner change rebinds.
			if (this._bindingContext == null)
				this.OnBindingContextChanged(EventArgs.Empty);
		}

		#endregion
	}
}
