/*
 * Implements a WPF numeric spin control whose decimal Value is a two-way dependency property
 * clamped between Mininum and Maximum. The up and down repeat buttons add or subtract SmallChange
 * and then raise SideButtonClick. Each actual change of Value refreshes the text block and raises
 * the bubbling ValueChanged event with the old and new values.
 */
using System.Windows;
using System.Windows.Controls;

namespace radika
{
	/// <summary>
	/// NumericUpDown.xaml の相互作用ロジック
	/// </summary>
	public partial class NumericUpDown : UserControl
	{
		/// <summary>
		/// CoerceValue runs on each set of Value before the change callback; changing Maximum or
		/// Mininum later does not re-clamp a Value already stored.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
		DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
			new FrameworkPropertyMetadata((decimal)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuablePropertyChanged, CoerceValue), ValidateValue);

		public static readonly DependencyProperty MaximumProperty =
		DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericUpDown),
			new FrameworkPropertyMetadata((decimal)100, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty MininumProperty =
		DependencyProperty.Register("Mininum", typeof(decimal), typeof(NumericUpDown),
			new FrameworkPropertyMetadata((decimal)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty SmallChangeProperty =
		DependencyProperty.Register("SmallChange", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata((decimal)1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly RoutedEvent ValueChangedEvent =
		EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));


		public static readonly RoutedEvent SideButtonClickEvent =
		EventManager.RegisterRoutedEvent("SideButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));


		/// <summary>
		/// WPF calls the change callback only when Value changes, not for the default 0, so the
		/// text is filled once here.
		/// </summary>
		public NumericUpDown()
		{
			InitializeComponent();
			UpdateText();
		}

		private void OnUPRepeatButton(object sender, RoutedEventArgs e)
		{
			// The new value is coerced, so at Maximum the sum is clamped back, nothing changes and
			// ValueChanged does not fire, yet SideButtonClick still does.
			this.Value += this.SmallChange;
			OnSideButtonClick();
		}

		private void OnDownRepeatButton(object sender, RoutedEventArgs e)
		{
			// Stepping down works the same way at Mininum: with SmallChange 1, Value 0.5 and
			// Mininum 0, the result -0.5 is clamped to 0.
			this.Value -= this.SmallChange;
			OnSideButtonClick();
		}

		private void OnSideButtonClick()
		{
			RoutedEventArgs args = new RoutedEventArgs(NumericUpDown.SideButtonClickEvent);
			this.RaiseEvent(args);
		}

		public decimal Maximum
		{
			get { return (decimal)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public decimal Mininum
		{
			get { return (decimal)GetValue(MininumProperty); }
			set { SetValue(MininumProperty, value); }
		}

		public decimal SmallChange
		{
			get { return (decimal)GetValue(SmallChangeProperty); }
			set { SetValue(SmallChangeProperty, value); }
		}

		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}



		private static void OnValuablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			NumericUpDown expanded = d as NumericUpDown;
			expanded.UpdateText();

			RoutedPropertyChangedEventArgs<decimal> arg = new RoutedPropertyChangedEventArgs<decimal>(
				(decimal)args.OldValue, (decimal)args.NewValue, NumericUpDown.ValueChangedEvent);
			expanded.OnValueChanged(arg);
		}

		private static object CoerceValue(DependencyObject e, object baseValue)
		{
			NumericUpDown expanded = e as NumericUpDown;
			decimal val = (decimal)baseValue;
			// Maximum is checked first and Mininum second, so if Mininum exceeds Maximum the
			// result is Mininum. For example, with Maximum 5 and Mininum 10, a value of 7 becomes
			// 5 and then 10.
			if (val >= expanded.Maximum) val = expanded.Maximum;
			if (val <= expanded.Mininum) val = expanded.Mininum;
			return val;
		}

		private static bool ValidateValue(object value)
		{
			return true;
		}



		public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
		{
			add { this.AddHandler(NumericUpDown.ValueChangedEvent, value); }
			remove { this.RemoveHandler(NumericUpDown.ValueChangedEvent, value); }
		}

		public event RoutedEventHandler SideButtonClick
		{
			add { this.AddHandler(NumericUpDown.SideButtonClickEvent, value); }
			remove { this.RemoveHandler(NumericUpDown.SideButtonClickEvent, value); }
		}

		/// <summary>
		/// Derived controls can override this to act on a change; if an override does not call the
		/// base, the routed event is not raised.
		/// </summary>
		protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
		{
			this.RaiseEvent(args);
		}

		private void UpdateText()
		{
			// Uses decimal's default ToString, so trailing zeros of the scale are kept: 1.50 shows
			// as 1.50.
			this.textBlock.Text = Value.ToString();
		}
	}
}
