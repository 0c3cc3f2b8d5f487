using System;
using System.ComponentModel;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// ラジオの放送方式です。
	/// </summary>
	public enum RadioMode
	{
		/// <summary>AM放送</summary>
		AM,
		/// <summary>FM放送</summary>
		FM,
	}

	/// <summary>
	/// ラジオ局を表します。
	/// </summary>
	public class RadioStation : INotifyPropertyChanged
	{
		private string _title;
		private decimal _freq;
		/// <summary>
		/// A station created without a mode is AM.
		/// </summary>
		private RadioMode _mode = RadioMode.AM;
		private object _stationKey;

		/// <summary>
		/// プロパティ値が変更されたときに発生します。
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 局名を取得または設定します。
		/// </summary>
		public string Title
		{
			get { return this._title; }
			set
			{
				if (this._title != value)
				{
					this._title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// 周波数(Hz)を取得または設定します。0は周波数なしを表します。
		/// </summary>
		public decimal Freq
		{
			get { return this._freq; }
			set
			{
				if (this._freq != value)
				{
					this._freq = value;
					this.OnPropertyChanged("Freq");
				}
			}
		}

		/// <summary>
		/// 放送方式を取得または設定します。
		/// </summary>
		public RadioMode Mode
		{
			get { return this._mode; }
			set
			{
				if (this._mode != value)
				{
					this._mode = value;
					this.OnPropertyChanged("Mode");
				}
			}
		}

		/// <summary>
		/// スケジュールとこの局を結び付けるキーを取得または設定します。
		/// 設定しない場合はこの局自身がキーになります。
		/// </summary>
		public object StationKey
		{
			// While unset, the station itself is the key, so a schedule whose key is this object
			// lands in its column. Setting null brings that back.
			get { return this._stationKey ?? this; }
			set
			{
				if (!object.Equals(this._stationKey, value))
				{
					this._stationKey = value;
					this.OnPropertyChanged("StationKey");
				}
			}
		}

		/// <summary>
		/// <see cref="RadioStation"/>クラスの既定のコンストラクタです。
		/// </summary>
		public RadioStation()
		{
		}

		/// <summary>
		/// 局名を指定して<see cref="RadioStation"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioStation(string title)
		{
			this._title = title;
		}

		/// <summary>
		/// 局名、放送方式と周波数(Hz)を指定して<see cref="RadioStation"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioStation(string title, RadioMode mode, decimal freq)
			: this(title)
		{
			this._mode = mode;
			this._freq = freq;
		}

		/// <summary>
		/// PropertyChangedイベントを発生させます。
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// 局名と周波数を返します。周波数が無い場合は局名だけを返します。
		/// </summary>
		/// <returns>例: "TBSラジオ\r\n954kHz", "J-WAVE\r\n81.3MHz"</returns>
		public override string ToString()
		{
			// Zero or negative means no frequency, and only the title is returned.
			if (this.Freq <= 0)
			{
				return this.Title;
			}
			if (this.Mode == RadioMode.FM)
			{
				// Freq is in Hz. 81300000 / 1000000 is 81.3, giving "81.3MHz". "0.0##" always
				// keeps one decimal.
				return this.Title + "\r\n" + (this.Freq / 1000000M).ToString("0.0##") + "MHz";
			}
			// 954000 / 1000 is 954, giving "954kHz". "0.###" drops trailing zeros.
			return this.Title + "\r\n" + (this.Freq / 1000M).ToString("0.###") + "kHz";
		}
	}
}
