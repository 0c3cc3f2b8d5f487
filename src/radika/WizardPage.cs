using System;
using System.Windows.Navigation;

namespace radika
{
	/// <summary>
	/// ウィザードの結果
	/// </summary>
	public class WizardPageResult
	{
		/// <summary>
		/// 最後のページまで進んだら true、中止されたら false
		/// </summary>
		public bool Result { get; set; }
	}

	/// <summary>
	/// ウィザードの1ページ。XAML から派生できるように型引数を閉じた PageFunction です。
	/// ページは Next(次のページ) で先へ進み、最後のページが Next() で終わると、そのページから前のページへ順に
	/// OnNextReturn(true) が呼ばれて WizardReturn が発生し、最初のページの WizardReturn で WizardTest が閉じます。
	/// </summary>
	public class WizardPage : PageFunction<WizardPageResult>
	{
		/// <summary>
		/// このページ以降のウィザードが終わったときに発生します。
		/// </summary>
		public event ReturnEventHandler<WizardPageResult> WizardReturn;

		public WizardPage()
		{
			// Back returns to the same instance, so what was entered on a page and the handlers
			// attached by Next stay in place.
			KeepAlive = true;
		}

		/// <summary>
		/// 前のページへ戻ります。最初のページなら中止します。
		/// </summary>
		protected void Back()
		{
			if (NavigationService != null && NavigationService.CanGoBack)
			{
				NavigationService.GoBack();
			}
			else
			{
				Finish(false);
			}
		}

		/// <summary>
		/// このページでウィザードを終えます(最後まで進んだ)。このページの OnNextReturn(true) も呼ばれます。
		/// </summary>
		protected void Next()
		{
			Finish(true);
		}

		/// <summary>
		/// 次のページへ進みます。次のページ以降が終わると、その結果でこのページの OnNextReturn が呼ばれ、
		/// このページも同じ結果で終わります。
		/// </summary>
		/// <param name="page">次のページ</param>
		protected void Next(WizardPage page)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}
			page.WizardReturn += (sender, e) => Finish(e.Result != null && e.Result.Result);
			NavigationService.Navigate(page);
		}

		/// <summary>
		/// このページから先のウィザードが終わったときに呼ばれます。result が true のときだけ、このページの内容を反映します。
		/// </summary>
		/// <param name="result">最後まで進んだら true</param>
		protected virtual void OnNextReturn(bool result)
		{
		}

		void Finish(bool result)
		{
			// This page applies its own choices first, then the page before it is told.
			OnNextReturn(result);
			OnWizardReturn(new ReturnEventArgs<WizardPageResult>(new WizardPageResult { Result = result }));
		}

		void OnWizardReturn(ReturnEventArgs<WizardPageResult> e)
		{
			var handler = WizardReturn;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
