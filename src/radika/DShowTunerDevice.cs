/*
 * A DirectShow tuner device with the fixed Title "DirectShow" and a State that stays Inactive.
 * Asking it for a reader or a writer plugin throws TunerDeviceException.
 */
using DorteRa.Sound;

namespace radika
{
    public class DShowTunerDevice : BaseTunerDevice
    {
        public override string Title
        {
            get { return "DirectShow"; }
        }

        public override TunerState State
        {
            get { return _isAlive; }
        }

        /// <summary>
        /// This field is private and is never reassigned here, so State always reports Inactive.
        /// </summary>
        private TunerState _isAlive = TunerState.Inactive;

        public DShowTunerDevice()
            : base()
        {
        }

        protected override IAMFReader CreateReaderCore(int priority)
        {
            throw new TunerDeviceException("未実装");
        }

        protected override IAMFWriterPlugin CreateWriterPlugin(BasePCMStream pcmStream)
        {
            throw new TunerDeviceException("未実装");
        }
    }
}
