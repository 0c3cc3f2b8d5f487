using System;

namespace radika {
	partial class AMFAudioSharedClient {
		private PriorityMode _priorityMode = PriorityMode.SubsequentPriority;

		/// <summary>
		/// The mode used by Create without a mode: the plug-ins that keep one client for all their
		/// devices (Radiko, Hukkou, NHK, DShow, DSound) store their PriorityMode here.
		/// </summary>
		public PriorityMode PriorityMode {
			get { return _priorityMode; }
			set { _priorityMode = value; }
		}

		/// <summary>
		/// Create with this client's PriorityMode.
		/// </summary>
		public IAMFReader Create(String url, Func<IAMFReader_ConnectionControllable> create, Int32 priority, Boolean share) {
			return Create(url, create, priority, share, PriorityMode);
		}
	}
}
