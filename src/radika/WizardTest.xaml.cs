/*
 * Hosts a wizard page in a WPF window shown modally over an optional Windows Forms owner. On load
 * it binds to itself and navigates its frame to the page. After each navigation, BackStack is
 * rebuilt as a breadcrumb: journal entry names, oldest first, then the current page's title. When
 * the page returns, its result becomes DialogResult, which ends the modal dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Collections.ObjectModel;
using WinForms = System.Windows.Forms;
using System.Windows.Interop;

namespace radika
{
	/// <summary>
	/// WizardTest.xaml の相互作用ロジック
	/// </summary>
	public partial class WizardTest : Window
	{
		WizardPage _pageFunction = default(WizardPage);

		public WizardTest(WizardPage pageFunction)
		{
			this.BackStack = new ObservableCollection<string>();
			if (pageFunction == null) throw new ArgumentNullException("pageFunction");
			_pageFunction = pageFunction;
			this.InitializeComponent();
		}

		public ObservableCollection<string> BackStack { get; set; }

		void NavigationWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = this;

			this.frame1.Navigated += frame1_Navigated;

			_pageFunction.WizardReturn += _pageFunction_Return;

			// Navigate to the starting page function.
			this.frame1.Navigate(_pageFunction);
		}

		void frame1_Navigated(object sender, NavigationEventArgs e)
		{
			BackStack.Clear();
			if (frame1.BackStack != null)
			{
				// The frame's journal lists the most recent entry first; inserting each name at
				// index 0 reverses that, putting the oldest first.
				frame1.BackStack.OfType<JournalEntry>()
					.ToList()
					.ForEach(x => BackStack.Insert(0, x.Name));
			}
			var p = e.Content as Page;
			if (p != null)
			{
				BackStack.Add(p.Title);
			}
		}

		/// <summary>
		/// Navigating away from our starting page.
		/// </summary>
		private void _pageFunction_Return(object sender, ReturnEventArgs<WizardPageResult> e)
		{
			// A return without a result counts as a cancel.
			if (e.Result != null)
			{
				this.DialogResult = e.Result.Result;
			}
			else
			{
				this.DialogResult = false;
			}
		}

		public bool? ShowDialog(string title, WinForms.Form form)
		{
			this.SetOwnerForm(form);
			this.Title = title;
			return this.ShowDialog();
		}

		void SetOwnerForm(WinForms.Form form)
		{
			// The interop helper lets a WinForms form own this WPF window by its handle; a null
			// form leaves the window without an owner.
			var owner = new WindowInteropHelper(this);
			owner.Owner = form != null ? form.Handle : IntPtr.Zero;
		}
	}
}
