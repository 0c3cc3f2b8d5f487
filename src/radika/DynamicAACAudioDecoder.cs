/*
 * Decodes AAC audio for the base decode stream by loading a native library at run time and calling
 * four of its exports through delegates. CreateDecoder loads the library, binds each export and
 * opens a decoder handle. InitDecoder then reads the sample rate and channel count from a first
 * input buffer, and Decode turns each later buffer into PCM bytes while reporting how many input
 * bytes it used. CloseDecoder releases the handle and unloads the library. Only CreateDecoder
 * fills the delegate fields, so every other override relies on it having run first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace radika
{
    // faac
    public class DynamicAACAudioDecoder : BaseAACAudioDecodeStream
    {
        /// <summary>
        /// Handle of the loaded library, kept so CloseDecoder can free it. It is reset to zero
        /// after freeing so a repeated close does not free it twice.
        /// </summary>
        private nint ptrLib = System.IntPtr.Zero;

        delegate nint faacDecOpen_Delegate();
        private faacDecOpen_Delegate faacDecOpen;

        delegate void faacDecClose_Delegate(nint hDecoder);
        private faacDecClose_Delegate faacDecClose;

        /// <summary>
        /// Sample rate and channels are passed by ref so the native call can write them back into
        /// the locals of InitDecoder.
        /// </summary>
        delegate int faacDecInit_Delegate(nint hDecoder, byte[] buffer, ref uint samplerate, ref uint channels);
        private faacDecInit_Delegate faacDecInit;

        delegate int faacDecDecode_Delegate(nint hDecoder, byte[] buffer, ref uint bytesconsumed, byte[] sample_buffer, ref uint samples);
        private faacDecDecode_Delegate faacDecDecode;

        public DynamicAACAudioDecoder(Stream stream) : base(stream)
        {
        }
        protected override System.IntPtr CreateDecoder()
        {
            // Each failing step throws an IOException whose message names that step. A throw after
            // this load leaves ptrLib set.
            ptrLib = LoadLibrary("libfaad.dll");
            if (ptrLib == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("LoadLibrary");
            }

            System.IntPtr proc_p = GetProcAddress(ptrLib, "faacDecOpen");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            // Turns the export address into a callable delegate. The same check-and-bind step
            // repeats for each export.
            faacDecOpen = (faacDecOpen_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(faacDecOpen_Delegate));


            proc_p = GetProcAddress(ptrLib, "faacDecClose");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            faacDecClose = (faacDecClose_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(faacDecClose_Delegate));


            proc_p = GetProcAddress(ptrLib, "faacDecInit");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            faacDecInit = (faacDecInit_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(faacDecInit_Delegate));


            proc_p = GetProcAddress(ptrLib, "faacDecDecode");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            faacDecDecode = (faacDecDecode_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(faacDecDecode_Delegate));


            // The decoder is opened only after all four exports have resolved.
            nint deco = faacDecOpen();
            if (deco == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("faacDecOpen");
            }
            return deco;
        }
        protected override void CloseDecoder(System.IntPtr decoder)
        {
            // A zero handle returns at once, so in that case the library stays loaded.
            if (decoder == System.IntPtr.Zero)
            {
                return;
            }
            faacDecClose(decoder);
            // The library is freed only after the close call, because that function's code lives
            // inside it.
            if (ptrLib != System.IntPtr.Zero)
            {
                FreeLibrary(ptrLib);
                ptrLib = System.IntPtr.Zero;
            }
        }
        protected override int InitDecoder(System.IntPtr decoder, byte[] buff, out int samplerate, out int channels)
        {
            // A buffer shorter than 6144 bytes is rejected with the same exception as a null one.
            if (buff == null || (buff.Length < 6144))
            {
                throw new System.ArgumentNullException("buff");
            }
            uint sr = 0;
            uint ch = 0;
            int r = 0;

            // A negative result means failure. Any non-negative value is returned to the caller
            // unchanged.
            r = faacDecInit(decoder, buff, ref sr, ref ch);
            if (r < 0)
            {
                throw new System.IO.IOException("faacDecInit");
            }

            samplerate = (int)sr;
            channels = (int)ch;
            return r;
        }

        protected override byte[] Decode(System.IntPtr decoder, byte[] buff, out int bytesconsumed)
        {
            if (decoder == System.IntPtr.Zero)
            {
                throw new System.ArgumentNullException("decoder");
            }
            if (buff == null || (buff.Length < 6144))
            {
                throw new System.ArgumentNullException("buff");
            }

            uint samples = 0;
            uint consumed = 0;
            int r = 0;

            // Output buffer of 4096 * 4 = 16384 bytes for the native decoder to fill.
            var pcmbuff = new byte[4096 * 4];
            r = faacDecDecode(decoder, buff, ref consumed, pcmbuff, ref samples);
            // Only FAAD_OK passes; the two named error codes and any other value throw. As a
            // result, bytesconsumed is assigned only on success.
            if (r == FAAD_FATAL_ERROR)
            {
                throw new System.IO.IOException("faacDecDecode FAAD_FATAL_ERROR");
            }
            else if (r == FAAD_ERROR)
            {
                throw new System.IO.IOException("faacDecDecode FAAD_ERROR");
            }
            else if (r != FAAD_OK)
            {
                throw new System.IO.IOException("faacDecDecode UnknownError " + r.ToString());
            }
            bytesconsumed = (int)consumed;
            // Keeps the first samples * 2 bytes. For example, 2048 samples give 4096 bytes of the
            // 16384-byte buffer.
            return pcmbuff.Take((int)samples * 2).ToArray();
        }
    }
}
