using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Core
{
	/// <summary>
	/// A window's size, position and state, kept in settings files (XmlSerializer).
	/// </summary>
	public class FormSetting
	{
		public enum WindowStateMode
		{
			/// <summary>Every state is kept as it is.</summary>
			NonIgnore,
			/// <summary>A minimized state is taken as normal.</summary>
			IgnoreMinimized,
		}

		/// <summary>
		/// For XmlSerializer.
		/// </summary>
		public FormSetting()
		{
			WindowState = FormWindowState.Normal;
		}

		public FormSetting(Size size, Point location)
		{
			Size = size;
			Location = location;
			WindowState = FormWindowState.Normal;
		}

		/// <summary>
		/// Takes the form's state; a maximized or minimized form gives its normal bounds.
		/// </summary>
		public FormSetting(Form form, WindowStateMode mode)
		{
			if (form == null) throw new ArgumentNullException("form");
			Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			Size = bounds.Size;
			Location = bounds.Location;
			WindowState = Apply(form.WindowState, mode);
		}

		public Size Size { get; set; }
		public Point Location { get; set; }
		public FormWindowState WindowState { get; set; }

		public void Load(Form form)
		{
			Load(form, WindowStateMode.NonIgnore);
		}

		/// <summary>
		/// Puts the form at the saved bounds and state.
		/// </summary>
		public void Load(Form form, WindowStateMode mode)
		{
			if (form == null) throw new ArgumentNullException("form");
			form.StartPosition = FormStartPosition.Manual;
			form.Location = Location;
			form.Size = Size;
			form.WindowState = Apply(WindowState, mode);
		}

		private static FormWindowState Apply(FormWindowState state, WindowStateMode mode)
		{
			return (mode == WindowStateMode.IgnoreMinimized && state == FormWindowState.Minimized) ? FormWindowState.Normal : state;
		}
	}
}
