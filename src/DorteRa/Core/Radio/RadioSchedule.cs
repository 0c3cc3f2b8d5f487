using System;
using System.ComponentModel;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// 番組表に表示するスケジュール（予定）を表します。
	/// </summary>
	public class RadioSchedule : INotifyPropertyChanged
	{
		private string _title;
		private object _stationKey;
		private DateTime _begin;
		private TimeSpan _time;

		/// <summary>
		/// プロパティ値が変更されたときに発生します。
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// スケジュール名を取得または設定します。
		/// </summary>
		public string Title
		{
			get { return this._title; }
			set
			{
				// Strings compare by value, so setting an equal title raises no event.
				if (this._title != value)
				{
					this._title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// このスケジュールの局を指すキーを取得または設定します。
		/// <see cref="RadioStation.StationKey"/>と等しい局の列に表示され、nullの場合は局に属しません。
		/// </summary>
		public object StationKey
		{
			get { return this._stationKey; }
			set
			{
				// object.Equals compares boxed or string keys by value, so an equal key raises no
				// event.
				if (!object.Equals(this._stationKey, value))
				{
					this._stationKey = value;
					this.OnPropertyChanged("StationKey");
				}
			}
		}

		/// <summary>
		/// 開始日時を取得または設定します。
		/// </summary>
		public DateTime Begin
		{
			get { return this._begin; }
			set
			{
				if (this._begin != value)
				{
					this._begin = value;
					this.OnPropertyChanged("Begin");
				}
			}
		}

		/// <summary>
		/// 期間を取得または設定します。
		/// </summary>
		public TimeSpan Time
		{
			get { return this._time; }
			set
			{
				if (this._time != value)
				{
					this._time = value;
					this.OnPropertyChanged("Time");
				}
			}
		}

		/// <summary>
		/// 終了日時（開始日時＋期間）を取得します。
		/// </summary>
		public DateTime End
		{
			// End is computed and raises no PropertyChanged of its own, even when Begin or Time
			// changes it. For example, Begin 10:00 with Time 1:30 gives 11:30. A negative Time
			// gives an End before Begin.
			get { return this._begin + this._time; }
		}

		/// <summary>
		/// 開始日時と期間を指定して<see cref="RadioSchedule"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioSchedule(DateTime begin, TimeSpan span)
			: this(null, null, begin, span)
		{
		}

		/// <summary>
		/// 名前、開始日時と期間を指定して<see cref="RadioSchedule"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioSchedule(string title, DateTime begin, TimeSpan span)
			: this(title, null, begin, span)
		{
		}

		/// <summary>
		/// 名前、局のキー、開始日時と期間を指定して<see cref="RadioSchedule"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioSchedule(string title, object station, DateTime begin, TimeSpan span)
		{
			// Fields are set directly, so construction raises no PropertyChanged.
			this._title = title;
			this._stationKey = station;
			this._begin = begin;
			this._time = span;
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
	}
}
