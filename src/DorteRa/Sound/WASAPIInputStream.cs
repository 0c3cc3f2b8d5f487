/*
 * Wraps WASAPI audio capture as a BaseSoundInputStream, plus a plugin class that exposes it under
 * the title "WASAPI" with its device list and a factory. Construction runs Initialize, which
 * resolves an endpoint, activates an IAudioClient in exclusive, event-driven mode, obtains the
 * capture and volume services and then calls StartThread. The overrides are the hooks the base
 * class uses. WaitBuffer blocks on the event the audio engine signals, ReadBuffer copies one
 * packet into a new byte array, and StartCore and StopCore start and stop the client. Dispose
 * releases the COM objects and also runs if Initialize fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using DorteRa.Sound.COM;
using DorteRa.Sound.WSAPI;

namespace DorteRa.Sound
{
    [Guid("59F1E882-0B31-4889-8FF1-F0B58A200EE4")]
    public class WASAPIInputStreamPlugin : ISoundInputStreamPlugin
    {
        #region ISoundInputStreamPlugin メンバ

        public string Title
        {
            get { return "WASAPI"; }
        }

        public Guid Guid
        {
            // The GUID comes from the GuidAttribute on this class, so editing that attribute
            // changes the plugin's identity.
            get { return this.GetType().GUID; }
        }

        public IEnumerable<SoundDeviceItem> Devices
        {
            // Each enumeration re-queries the system, because DeviceItems is a lazy iterator.
            get { return WASAPIInputStream.DeviceItems; }
        }

        public BaseSoundInputStream Create(string deviceID, int samplesPerSecond, short bit, short channel, int bufferMillSeconds)
        {
            // deviceID becomes the driverGuid argument, so a null or empty ID selects the default
            // capture endpoint.
            return new WASAPIInputStream(deviceID, samplesPerSecond, bit, channel, bufferMillSeconds);
        }

        #endregion

    }

    public class WASAPIInputStream : BaseSoundInputStream
    {
        private IAudioClient _audioClient;
        private IAudioCaptureClient _captureClient;
        private ISimpleAudioVolume _simpleAudioVolume;
        /// <summary>
        /// Created only when the stream uses event callbacks and registered with the client, so the
        /// handle must live as long as the client.
        /// </summary>
        private AutoResetEvent _event;
        /// <summary>
        /// In bytes, not frames: Initialize multiplies the frame count by BlockAlign.
        /// </summary>
        private uint _bufferSize;
        private int _bufferSegmentSize;
        /// <summary>
        /// Zero means unset; ReadBuffer stores the first packet's position here.
        /// </summary>
        private ulong _qPCPosition;
        private ulong _lastqPCPosition;

        public static IEnumerable<SoundDeviceItem> DeviceItems
        {
            get
            {
                // Devices are filtered to ACTIVE in the query and again by State before yielding
                // name and ID pairs.
                foreach (var item in WASAPIDeviceEnum.CaptureDevices(DEVICE_STATE.ACTIVE))
                {
                    if (item.State == DEVICE_STATE.ACTIVE)
                    {
                        yield return new SoundDeviceItem { Name = item.FriendlyName, ID = item.DeviceId };
                    }
                }
            }
        }


        /// <summary>
        /// 指定したリニアPCM音声形式でサウンド入力ストリームを初期化します。
        /// </summary>
        /// <param name="samplesPerSecond">サンプリング レート (samples per second[Hz])。一般的なサンプリング周波数には 8, 11.025, 16, 22.05, 44.1[kHz] があります。</param>
        /// <param name="bit">サンプルあたりのビット数 (typically 8 または 16)。</param>
        /// <param name="channel">サウンドのチャンネル。Monauralなら1。</param>
        public WASAPIInputStream(int samplesPerSecond, short bit, short channel)
            : base(samplesPerSecond, bit, channel) 
        {
            // A null ID makes Initialize use the default capture endpoint.
            this.Initialize(null);
        }

        /// <summary>
        /// 指定したリニアPCM音声形式でサウンド入力ストリームを初期化します。
        /// </summary>
        /// <param name="samplesPerSecond">サンプリング レート (samples per second[Hz])。一般的なサンプリング周波数には 8, 11.025, 16, 22.05, 44.1[kHz] があります。</param>
        /// <param name="bit">サンプルあたりのビット数 (typically 8 または 16)。</param>
        /// <param name="channel">サウンドのチャンネル。Monauralなら1。</param>
        /// <param name="bufferMilliSecond">バッファサイズ。値が少ない程処理は高速になりますが、音が欠ける可能性が増えます。</param>
        public WASAPIInputStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond)
            : base(samplesPerSecond, bit, channel, bufferMilliSecond) 
        {
            this.Initialize(null);
        }

        /// <summary>
        /// 指定したリニアPCM音声形式でサウンド入力ストリームを初期化します。
        /// </summary>
        /// <param name="driverGuid">使用するデバイスのドライバー識別子</param>
        /// <param name="samplesPerSecond">サンプリング レート (samples per second[Hz])。一般的なサンプリング周波数には 8, 11.025, 16, 22.05, 44.1[kHz] があります。</param>
        /// <param name="bit">サンプルあたりのビット数 (typically 8 または 16)。</param>
        /// <param name="channel">サウンドのチャンネル。Monauralなら1。</param>
        public WASAPIInputStream(string driverGuid, int samplesPerSecond, short bit, short channel)
            : base(samplesPerSecond, bit, channel) 
        {
            this.Initialize(driverGuid);
        }

        /// <summary>
        /// 指定したリニアPCM音声形式でサウンド入力ストリームを初期化します。
        /// </summary>
        /// <param name="driverGuid">使用するデバイスのドライバー識別子</param>
        /// <param name="samplesPerSecond">サンプリング レート (samples per second[Hz])。一般的なサンプリング周波数には 8, 11.025, 16, 22.05, 44.1[kHz] があります。</param>
        /// <param name="bit">サンプルあたりのビット数 (typically 8 または 16)。</param>
        /// <param name="channel">サウンドのチャンネル。Monauralなら1。</param>
        /// <param name="bufferMilliSecond">バッファサイズ。値が少ない程処理は高速になりますが、音が欠ける可能性が増えます。</param>
        public WASAPIInputStream(string driverGuid, int samplesPerSecond, short bit, short channel, int bufferMilliSecond)
            : base(samplesPerSecond, bit, channel, bufferMilliSecond) 
        {
            this.Initialize(driverGuid);
        }

        /// <summary>
        /// Initial values only; Initialize overwrites both from the device period before using
        /// them.
        /// </summary>
        private uint _segmentCount = 4;
        private uint _latencyMillSec = 50;

        private void Initialize(string driverGuid)
        {
            IntPtr ptr = IntPtr.Zero;
            IMMDevice device = null;
            try
            {
                HResult result = HResult.S_OK;
                IMMDeviceEnumerator ide = new MMDeviceEnumerator() as IMMDeviceEnumerator;
                // The as cast yields null rather than throwing if the COM object lacks the
                // interface.
                if (ide == null)
                    throw new System.IO.IOException("IMMDeviceEnumeratorが取得できませんでした。");

                if (string.IsNullOrEmpty(driverGuid))
                {
                    result = ide.GetDefaultAudioEndpoint(EDataFlow.eCapture, ERole.eMultimedia, out device);
                    result.ThrowComException("GetDefaultAudioEndpoint");
                }
                else
                {
                    result = ide.GetDevice(driverGuid, out device);
                    result.ThrowComException("mmDeviceEnumerator.GetDevice");
                }

                object ia;

                // The result is cast before it is checked, but a failing HResult still throws on
                // the next line before the null check runs.
                result = device.Activate(typeof(IAudioClient).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, out ia);
                _audioClient = ia as IAudioClient;
                result.ThrowComException("mmDevice.Activate ");
                if (_audioClient == null)
                {
                    throw new System.IO.IOException("IAudioClientが取得できませんでした。");
                }

                long defaultPeriod;
                long minimumPeriod;
                result = _audioClient.GetDevicePeriod(out defaultPeriod, out minimumPeriod);
                result.ThrowComException("audioClient.GetDevicePeriod");
                // Periods arrive in units of 10000 per millisecond, and integer division
                // truncates. For example, a minimum of 30000 gives 3 ms, and a default of 100000
                // gives 3 segments. A zero minimum makes the division throw DivideByZeroException.
                _latencyMillSec = (uint)(minimumPeriod / 10000);
                _segmentCount = (uint)(defaultPeriod / minimumPeriod);

                WaveFormatEx format = WaveFormatEx.Create(this.Samplerate, this.Bit, this.Channels);

                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(format));
                Marshal.StructureToPtr(format, ptr, false);
                // Converts back to device units, for example 3 ms to 30000.
                long periodicity = 10000 * _latencyMillSec;
                long bufferDuration = periodicity * _segmentCount;
                // Constant true, so the exclusive branch is the one taken.
                bool useExclusiveMode = (true);
                AUDCLNT_STREAMFLAGS flags = AUDCLNT_STREAMFLAGS.EVENTCALLBACK;

                AUDCLNT_SHAREMODE mode;
                if (useExclusiveMode)
                {
                    mode = AUDCLNT_SHAREMODE.EXCLUSIVE;
                    if (flags == AUDCLNT_STREAMFLAGS.EVENTCALLBACK)
                    {
                        // Since flags is EVENTCALLBACK, period and duration both become 5000000,
                        // which is 500 ms at 10000 per millisecond. This replaces the values
                        // computed just above.
                        periodicity = bufferDuration = 5000000;
                    }
                    else
                    {
                        periodicity = bufferDuration = 20000000;
                    }
                }
                else
                {
                    mode = AUDCLNT_SHAREMODE.SHARED;
                    periodicity = 0;
                }

                // ptr must hold the marshalled WaveFormatEx until this call returns; it is freed
                // only in finally.
                result = _audioClient.Initialize(
                    mode, AUDCLNT_STREAMFLAGS.NOPERSIST | flags, bufferDuration, periodicity, ptr, Guid.Empty);
                result.ThrowComException("audioClient.Initialize");

                if (flags == AUDCLNT_STREAMFLAGS.EVENTCALLBACK)
                {
                    _event = new AutoResetEvent(false);
                    result = _audioClient.SetEventHandle(_event.SafeWaitHandle.DangerousGetHandle());
                    result.ThrowComException("audioClient.SetEventHandle");
                }

                uint allocatedBufferSize;
                // The size is in frames and feeds the segment-size calculation below.
                result = _audioClient.GetBufferSize(out allocatedBufferSize);
                result.ThrowComException("audioClient.GetBufferSize ");

                var tmpGuid = typeof(IAudioCaptureClient).GUID;
                object caputureClient;
                result = _audioClient.GetService(ref tmpGuid, out caputureClient);
                result.ThrowComException("audioClient.GetService ");
                _captureClient = caputureClient as IAudioCaptureClient;
                if (_captureClient == null)
                {
                    throw new System.IO.IOException("IAudioCaptureClientが取得できませんでした。");
                }

                tmpGuid = typeof(ISimpleAudioVolume).GUID;
                object simpleAudioDuck;
                result = _audioClient.GetService(ref tmpGuid, out simpleAudioDuck);
                result.ThrowComException("audioClient.GetService ");
                _simpleAudioVolume = simpleAudioDuck as ISimpleAudioVolume;
                if (_simpleAudioVolume == null)
                {
                    throw new System.IO.IOException("ISimpleAudioVolumeが取得できませんでした。");
                }

                // Converted to bytes. For example, 4800 frames with 16-bit stereo (BlockAlign 4)
                // gives 19200.
                result = _audioClient.GetBufferSize(out _bufferSize);
                _bufferSize *= (uint)this.BlockAlign;
                result.ThrowComException("audioClient.GetBufferSize");
                // Frames per segment, for example 4800 / 3 = 1600. If the default period was
                // shorter than the minimum, _segmentCount is 0 and this throws
                // DivideByZeroException.
                _bufferSegmentSize = (int)(allocatedBufferSize / _segmentCount);
                // Runs last, so the thread only starts once every COM object is in place.
                this.StartThread();
            }
            catch (COMException ex)
            {
                // Dispose releases whatever was already acquired, then the COM error is rethrown
                // as an IOException with the original as the inner exception.
                this.Dispose();
				throw new System.IO.IOException(ex.Message, ex);
            }
			catch
			{
				// Other exceptions, including the IOExceptions thrown above, also dispose and
				// propagate unchanged.
				this.Dispose();
				throw;
			}
            finally
            {
                // Runs on success and failure alike. The device is released because only the
                // IAudioClient activated from it is kept.
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
                if (device != null)
                    Marshal.ReleaseComObject(device);
            }
        }

        /// <summary>
        /// Stops the client without checking the result, then releases each COM object and nulls
        /// it, so a second call skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_audioClient != null)
            {
                _audioClient.Stop();
                Marshal.ReleaseComObject(_audioClient);
                _audioClient = null;
            }

            if (_simpleAudioVolume != null)
            {
                Marshal.ReleaseComObject(_simpleAudioVolume);
                _simpleAudioVolume = null;
            }
            if (_captureClient != null)
            {
                Marshal.ReleaseComObject(_captureClient);
                _captureClient = null;
            }
        }

        protected override bool WaitBuffer()
        {
            if (_event != null)
            {
                // Passes -1 to wait with no timeout. Without an event the method returns true at
                // once and reading proceeds unblocked.
                return Wait(_event, -1);
            }
            return true;
        }

        protected override byte[] ReadBuffer()
        {
            byte[] buffer;
            try
            {
                int packetLength;
                // Packet length is in frames; zero returns an empty array, not null.
                HResult result = _captureClient.GetNextPacketSize(out packetLength);
                result.ThrowComException("captureClient.GetNextPacketSize");
                if (packetLength == 0)
                {
                    buffer = new byte[0];
                    return buffer;
                }

                // Frames times BlockAlign gives bytes, for example 480 × 4 = 1920.
                buffer = new byte[packetLength * this.BlockAlign];

                IntPtr bufferPointer;
                uint numFramesToRead;
                AUDCLNT_BUFFERFLAGS bufferFlags;
                ulong devicePosition, qPCPosition;
                result = _captureClient.GetBuffer(out bufferPointer, out numFramesToRead, out bufferFlags, out devicePosition, out qPCPosition);
                result.ThrowComException("captureClient.GetBuffer");
                if (bufferPointer == IntPtr.Zero)
                {
                    throw new System.IO.IOException("バッファが取得できませんでした。");
                }
                if (_qPCPosition == 0)
                {
                    _qPCPosition = qPCPosition;
                }
                _lastqPCPosition = qPCPosition;

                // When bit 0x01 is set, the copy is skipped and the array keeps the zeros it was
                // allocated with.
                var isSilent = ((int)bufferFlags) & 0x01;

                try
                {
                    if (isSilent == 0)
                        Marshal.Copy(bufferPointer, buffer, 0, buffer.Length);
                }
                finally
                {
                    // ReleaseBuffer runs in finally, so the packet is handed back even if the copy
                    // throws.
                    _captureClient.ReleaseBuffer(numFramesToRead);
                }
            }
            catch (COMException ex)
            {
                // Only COMException is wrapped; the IOException for a null buffer passes through
                // as is.
                throw new System.IO.IOException(ex.Message, ex);
            }
            return buffer;
        }

        protected override void StartCore()
        {
            // A failing HResult throws a COMException through ThrowComException.
            HResult result = _audioClient.Start();
            result.ThrowComException("audioClient.Start ");
        }

        protected override void StopCore()
        {
            HResult result = _audioClient.Stop();
            result.ThrowComException("audioClient.Stop");
        }
    }
}
