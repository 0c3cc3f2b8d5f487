using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace radika
{
	/// <summary>
	/// イコライザウィンドウ。DSoundOutputStream の ParamEq の8帯域(125Hz～16kHz)のゲイン(dB)を
	/// RadikaApp.PlayEqualizerValues に設定します。値は再生中ならすぐ、そうでなければ次の再生から効きます。
	/// </summary>
	public class EqualizerForm : Form
	{
		private static readonly string[] _bandNames = { "125", "250", "500", "1k", "2k", "4k", "8k", "16k" };

		private readonly RadikaApp _app;
		private readonly TrackBar[] _bands = new TrackBar[_bandNames.Length];
		private readonly Label _status = new Label();
		private readonly Timer _timer = new Timer();

		public EqualizerForm(RadikaApp app)
		{
			_app = app;

			Text = "イコライザ";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			ClientSize = new Size(_bandNames.Length * 40 + 20, 230);

			int[] values = app.PlayEqualizerValues;
			for (int i = 0; i < _bands.Length; i++)
			{
				var bar = new TrackBar()
				{
					Orientation = Orientation.Vertical,
					Minimum = (int)ParamEqEffect.GainMin,
					Maximum = (int)ParamEqEffect.GainMax,
					TickFrequency = 5,
					Value = values != null && i < values.Length ? Math.Max((int)ParamEqEffect.GainMin, Math.Min((int)ParamEqEffect.GainMax, values[i])) : 0,
					Location = new Point(10 + i * 40, 10),
					Size = new Size(40, 170),
				};
				bar.ValueChanged += bar_ValueChanged;
				_bands[i] = bar;
				Controls.Add(bar);
				Controls.Add(new Label()
				{
					Text = _bandNames[i],
					TextAlign = ContentAlignment.MiddleCenter,
					Location = new Point(10 + i * 40, 182),
					Size = new Size(40, 16),
				});
			}

			_status.Location = new Point(10, 204);
			_status.Size = new Size(ClientSize.Width - 20, 16);
			Controls.Add(_status);

			// 再生の開始・停止やデバイスの切り替えで変わるので、表示中は見直す
			_timer.Interval = 1000;
			_timer.Tick += (sender, e) => UpdateStatus();
			_timer.Start();
			UpdateStatus();
		}

		private void UpdateStatus()
		{
			_status.Text = _app.EnableEqualizer ? "" : "再生中のデバイスはイコライザを使えません。";
		}

		private void bar_ValueChanged(object sender, EventArgs e)
		{
			int[] values = new int[_bands.Length];
			for (int i = 0; i < _bands.Length; i++)
			{
				values[i] = _bands[i].Value;
			}
			_app.PlayEqualizerValues = values;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
