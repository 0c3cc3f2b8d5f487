/*
 * Builds the reader and writer pair for one tuner and tracks connection attempts. Create asks for
 * a reader and then a writer plugin, and disposes the reader if the writer cannot be made.
 * CreateReader wraps the subclass's reader so that a max-connection error is reported back to the
 * device before it is rethrown. BaseNetworkTunerDevice adds a throttle: it records the time of
 * each attempt and refuses or delays new attempts according to the retry limit, the retry interval
 * and an Inactive state that is set when a later connection takes priority.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using DorteRa.Sound;

namespace radika
{
    public abstract class BaseTunerDevice : ITunerDevice
    {


        public abstract string Title { get; }
        public abstract TunerState State { get; }
        public int ConnectingCount { get; protected set; }

        /// <summary>
        /// The written devices override this one; the newer ones override the overload taking the
        /// plug-in's PriorityMode, which this default forwards to.
        /// </summary>
        protected virtual IAMFReader CreateReaderCore(int priority)
        {
            return CreateReaderCore(priority, PriorityMode);
        }
        /// <summary>
        /// A subclass must override one of the two overloads; if it overrides neither, the
        /// forwarding ends here with NotSupportedException.
        /// </summary>
        protected virtual IAMFReader CreateReaderCore(int priority, PriorityMode priorityMode)
        {
            throw new NotSupportedException(GetType().Name + " overrides neither CreateReaderCore.");
        }
        /// <summary>
        /// The creating plug-in's PriorityMode, set by BaseTunerDevicePlugin when it hands out the device.
        /// </summary>
        public PriorityMode PriorityMode { get; set; } = PriorityMode.SubsequentPriority;
        protected abstract IAMFWriterPlugin CreateWriterPlugin(BasePCMStream pcmStream);

        public BaseTunerDevice()
        {


        }
        /// <summary>
        /// The finalizer passes false, so subclasses release only unmanaged state on that path.
        /// </summary>
        ~BaseTunerDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
        }


        /// <summary>
        /// The reader is built before the writer; if either step throws, a reader that was already
        /// created is disposed and the original exception is rethrown, leaving both out values
        /// null.
        /// </summary>
        public void Create(int priority,BasePCMStream pcmStream,out IAMFReader reader,out IAMFWriterPlugin writer)
        {
            reader = null; writer = null;
            try
            {
                reader = CreateReader(priority);
                writer = CreateWriterPlugin(pcmStream);
            }
            catch
            {
                if (reader != null)
                {
                    reader.Dispose(); reader = null;
                }
                throw;
            }

        }

        public virtual IAMFReader CreateReader(int priority)
        {
            return new MyAMFReader(this, CreateReaderCore(priority));
        }


        /// <summary>
        /// Passes every call through to the inner reader, except that a max-connection error is
        /// first handed to the owning device.
        /// </summary>
        private class MyAMFReader : IAMFReader
        {
            BaseTunerDevice _tuner;
            IAMFReader _reader;
            public MyAMFReader(BaseTunerDevice tuner, IAMFReader reader)
            {
                _tuner = tuner;
                _reader = reader;
            }

            public AMFPacket ReadPacket()
            {
                try
                {
                    return _reader.ReadPacket();
                }
                catch (AMFReaderMaxConnectionException err)
                {
                    _tuner.OnMaxConnectionErrar(err);
                    throw;
                }
            }

            public int ByteSpeed
            {
                get
                {
                    return _reader.ByteSpeed;
                }
            }

            public bool Disposed
            {
                get
                {
                    return _reader.Disposed;
                }
            }

            public void Dispose()
            {
                _reader.Dispose();
            }

        }
        /// <summary>
        /// The base device ignores the error; BaseNetworkTunerDevice uses it to stop further
        /// connections.
        /// </summary>
        protected virtual void OnMaxConnectionErrar(AMFReaderMaxConnectionException err)
        {

        }

    }

    public abstract class BaseNetworkTunerDevice : BaseTunerDevice
    {
        /// <summary>
        /// Only attempts made within the last hour count toward the retry limit.
        /// </summary>
        private static readonly TimeSpan _nextRetryInterval=new TimeSpan(1,0,0);
        /// <summary>
        /// Set on dispose; a pending wait between retries is cut short when it is signalled.
        /// </summary>
        protected ManualResetEvent Stop { get; private set; }

        private int _maxRetry;
        private int _retryIntervalSeconds;

        /// <summary>
        /// The times of recorded attempts, oldest first; CheckActive removes the old ones from the
        /// front.
        /// </summary>
        private List<DateTime> _retryList = new List<DateTime>();
        private TunerState _enable;


        public BaseNetworkTunerDevice(int maxRetry, int retryIntervalSeconds)
        {
            Stop = new ManualResetEvent(false);

            if (maxRetry < 0)
            {
                throw new ArgumentOutOfRangeException("maxRetry");
            }
            if (retryIntervalSeconds < 0)
            {
                throw new ArgumentOutOfRangeException("retryIntervalSeconds");
            }
            _maxRetry = maxRetry;
            _retryIntervalSeconds = retryIntervalSeconds;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop.Set();
            }
        }


        public override TunerState State
        {
            get
            {
                return CheckActive(false);
            }
        }

        /// <summary>
        /// Retry limits only apply once the device has connected successfully at least once; in any
        /// other state, the state is returned unchanged.
        /// </summary>
        private TunerState CheckActive(bool wait)
        {
            if (_enable != TunerState.Active)
            {
                return _enable;
            }

            //最高再試行回数超えないようにする
            DateTime n = DateTime.Now;
            DateTime d = n.Add(-_nextRetryInterval);
            while (_retryList.Count > 0 && _retryList[0] < d)
            {
                _retryList.RemoveAt(0);
            }

            // The test is greater than, so maxRetry + 1 attempts within the hour are allowed. For
            // example, with maxRetry 2, a third recorded attempt makes the next check return
            // Inactive.
            if (_retryList.Count > _maxRetry)
            {
                return TunerState.Inactive;
            }


            //前回のリトライ時間を待つ
            if (_retryList.Count > 0)
            {
                // With wait set, this blocks until the last attempt time plus the retry interval,
                // or until Stop is signalled. For example, with a 10 s interval and a last attempt
                // 4 s ago, it waits about 6 s.
                DateTime b = _retryList[_retryList.Count - 1];
                DateTime next = b.AddSeconds(_retryIntervalSeconds);
                if (next > DateTime.Now)
                {
                    if (wait)
                    {
                        Stop.WaitOne((int)(next - DateTime.Now).TotalMilliseconds);
                    }
                }
            }

            return _enable;
        }

        public override IAMFReader CreateReader(int priority)
        {
            // Once Inactive is set by a max-connection error under SubsequentPriority, no path in
            // this class clears it, so every later call throws here.
            if (_enable == TunerState.Inactive)
            {
                throw new TunerDeviceException(
                    "後続の接続を優先するため、接続が切断されました。"
                    + "後続の取り合いによる無限ループを避けるため、これ以上接続処理を実行できません。"
                    );
            }
            // This may block for the retry interval, and it throws when the hourly limit has been
            // reached.
            if (CheckActive(true) == TunerState.Inactive)
            {
                throw new TunerDeviceException
                    ("現在制限によりリトライ不能です。再度リトライが可能になるまで接続作業を行えません。");
            }

            try
            {
                IAMFReader reader = base.CreateReader(priority);
                _enable = TunerState.Active;
                ConnectingCount++;
                _retryList.Add(DateTime.Now);
                return reader;
            }
            catch (TunerDeviceException err)
            {
                // A max-connection refusal sets the Wait state and is not counted as an attempt;
                // any other TunerDeviceException is counted like a successful connection. Other
                // exception types are not counted.
                if (err.MaxConnection)
                {
                    _enable = TunerState.Wait;
                    throw;
                }
                ConnectingCount++;
                _retryList.Add(DateTime.Now);
                throw;
            }

        }


        /// <summary>
        /// Only under SubsequentPriority does losing the connection to a later one disable this
        /// device for good.
        /// </summary>
        protected override void OnMaxConnectionErrar(AMFReaderMaxConnectionException err)
        {
            if (err.PriorityMode == PriorityMode.SubsequentPriority)
            {
                _enable = TunerState.Inactive;
            }

        }

    }
}
