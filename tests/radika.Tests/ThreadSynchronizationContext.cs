using System.Threading;
using System.Windows.Forms;

namespace radika.Tests
{
	/// <summary>
	/// Runs what a BackgroundWorker reports on the thread that made this context, as a window's thread does in the
	/// program. Mono's WindowsFormsSynchronizationContext posts through one control made on the thread that first
	/// made such a context, which in a test run may be another test's thread that no longer pumps messages.
	/// </summary>
	sealed class ThreadSynchronizationContext : SynchronizationContext
	{
		readonly Control _marshal = new Control();

		public ThreadSynchronizationContext()
		{
			var handle = _marshal.Handle;     // the posts go to the thread that made the handle
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_marshal.BeginInvoke(d, state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			_marshal.Invoke(d, state);
		}
	}
}
