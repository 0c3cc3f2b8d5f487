/*
 * Owns one unmanaged audio buffer and the header describing it, prepared against a given playback
 * or capture handle. The constructor allocates both blocks, writes the header pointing at the
 * buffer, then prepares it. Dispose unprepares and frees them and can run repeatedly because each
 * step zeroes its pointer. For playback, WriteBuffer copies bytes in and queues the header. For
 * capture, AddReadBuffer queues it, and once the device fills it, RecordedSize gives the byte
 * count for ReadBuffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DorteRa.Sound
{
    public class WaveHader : IDisposable
    {
        private IntPtr _bufferPtr;
        private IntPtr _wavehdrPtr;
        /// <summary>
        /// True selects the waveOut prepare and unprepare calls, false the waveIn ones.
        /// </summary>
        private bool _waveOut;

        /// <summary>
        /// Stays zero until preparation succeeds, so Dispose unprepares only a prepared header.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        public int BufferSize { get; private set; }
        public long Position { get; set; }

        public bool IsInQueue
        {
            get
            {
                // The device updates the header in native memory, so each read takes a fresh copy.
                var wavehdr = (WAVE.WAVEHDR)Marshal.PtrToStructure(_wavehdrPtr, typeof(WAVE.WAVEHDR));
                return (wavehdr.dwFlags & 0x10u) != 0;
            }
        }

        public int RecordedSize
        {
            get
            {
                var wavehdr = (WAVE.WAVEHDR)Marshal.PtrToStructure(_wavehdrPtr, typeof(WAVE.WAVEHDR));
                return (int)wavehdr.dwBytesRecorded;
            }
        }

        public WaveHader(IntPtr handle, int bufferSize, bool waveOut = true)
        {
            _waveOut = waveOut;

            // Zero is accepted; a negative size throws before anything is allocated.
            if (0 > bufferSize)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            this.BufferSize = bufferSize;
            try
            {
                _bufferPtr = Marshal.AllocHGlobal(bufferSize);
                _wavehdrPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WAVE.WAVEHDR)));

                // fDeleteOld is false because the block was just allocated and holds nothing to
                // release.
                Marshal.StructureToPtr(new WAVE.WAVEHDR
                {
                    lpData = _bufferPtr,
                    dwBufferLength = (uint)bufferSize,
                    dwUser = 0,
                    dwFlags = 0,
                    dwLoops = 0,
                }, _wavehdrPtr, false);

                WAVE.MMRESULT ret;
                if (_waveOut)
                {
                    ret = WAVE.WAVELib.waveOutPrepareHeader(handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
                    if (ret != WAVE.MMRESULT.NOERROR)
                    {
                        throw new IOException("waveOutPrepareHeader " + ret);
                    }
                }
                else
                {
                    ret = WAVE.WAVELib.waveInPrepareHeader(handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
                    if (ret != WAVE.MMRESULT.NOERROR)
                    {
                        throw new IOException("waveInPrepareHeader " + ret);
                    }
                }
                _handle = handle;
            }
            catch
            {
                // _handle is still zero here, so Dispose only frees whichever blocks were
                // allocated.
                this.Dispose();
                throw;
            }
        }

        ~WaveHader()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                if (_waveOut)
                {
                    // Unprepare runs before the memory it refers to is freed below.
                    WAVE.WAVELib.waveOutUnprepareHeader(_handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
                }
                else
                {
                    WAVE.WAVELib.waveInUnprepareHeader(_handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
                }
                _handle = IntPtr.Zero;
            }

            if (_bufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_bufferPtr);
                _bufferPtr = IntPtr.Zero;
            }

            if (_wavehdrPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_wavehdrPtr);
                _wavehdrPtr = IntPtr.Zero;
            }
        }

        public void WriteBuffer(byte[] buff, int offset, int size)
        {
            // The data goes to the start of the buffer, and the header length stays BufferSize, so
            // the whole buffer is queued whatever size is copied.
            Marshal.Copy(buff, offset, _bufferPtr, size);
            var ret = WAVE.WAVELib.waveOutWrite(_handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
            if (ret != WAVE.MMRESULT.NOERROR)
            {
                throw new IOException("waveOutWrite " + ret);
            }
        }

        public void ReadBuffer(byte[] buff, int offset, int size)
        {
            // Copies from the start of the buffer; size would normally be RecordedSize after
            // capture completes.
            Marshal.Copy(_bufferPtr, buff, offset, size);
        }

        public void AddReadBuffer()
        {
            var ret = WAVE.WAVELib.waveInAddBuffer(_handle, _wavehdrPtr, (uint)Marshal.SizeOf(typeof(WAVE.WAVEHDR)));
            if (ret != WAVE.MMRESULT.NOERROR)
            {
                throw new IOException("waveInAddBuffer " + ret);
            }
        }
    }
}
