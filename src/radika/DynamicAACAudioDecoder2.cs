/*
 * Decodes AAC audio for the base decode stream through a different native library interface, bound
 * at run time with the same load-and-bind steps. CreateDecoder resolves five exports and opens a
 * handle. InitDecoder passes the buffer length explicitly and gets the channel count back as a
 * byte. Decode reads its status, consumed byte count and sample count from a frame-info struct
 * rather than from a return code, then copies the samples out of native memory. Error codes that
 * are not one of the two named constants are turned into text by the library's message export.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace radika
{
    // faad2
    public class DynamicAACAudioDecoder2 : BaseAACAudioDecodeStream
    {
        /// <summary>
        /// Handle of the loaded library, freed and reset to zero by CloseDecoder.
        /// </summary>
        private nint ptrLib = System.IntPtr.Zero;

        delegate nint NeAACDecOpen_Delegate();
        private NeAACDecOpen_Delegate NeAACDecOpen;

        delegate void NeAACDecClose_Delegate(nint hDecoder);
        private NeAACDecClose_Delegate NeAACDecClose;

        delegate int NeAACDecInit_Delegate(nint hDecoder, byte[] buffer, uint buffer_size, ref uint samplerate, ref byte channels);
        private NeAACDecInit_Delegate NeAACDecInit;

        /// <summary>
        /// The frame-info struct passed by ref carries error, bytesconsumed and samples back from
        /// the native call. The returned pointer addresses the decoded output.
        /// </summary>
        delegate nint NeAACDecDecode_Delegate(nint hDecoder, ref libfaad2.NeAACDecFrameInfo hInfo, byte[] buffer, uint buffer_size);
        private NeAACDecDecode_Delegate NeAACDecDecode;

        /// <summary>
        /// Returns a pointer to an ANSI text that describes the given error code.
        /// </summary>
        delegate nint NeAACDecGetErrorMessage_Delegate(byte errcode);
        private NeAACDecGetErrorMessage_Delegate NeAACDecGetErrorMessage;

        public DynamicAACAudioDecoder2(Stream stream) : base(stream)
        {
        }
        protected override System.IntPtr CreateDecoder()
        {
            ptrLib = LoadLibrary("libfaad2.dll");
            if (ptrLib == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("LoadLibrary");
            }

            System.IntPtr proc_p = GetProcAddress(ptrLib, "NeAACDecOpen");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            NeAACDecOpen = (NeAACDecOpen_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(NeAACDecOpen_Delegate));


            proc_p = GetProcAddress(ptrLib, "NeAACDecClose");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            NeAACDecClose = (NeAACDecClose_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(NeAACDecClose_Delegate));


            proc_p = GetProcAddress(ptrLib, "NeAACDecInit");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            NeAACDecInit = (NeAACDecInit_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(NeAACDecInit_Delegate));


            proc_p = GetProcAddress(ptrLib, "NeAACDecDecode");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            NeAACDecDecode = (NeAACDecDecode_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(NeAACDecDecode_Delegate));

            // This fifth export is used only to build the message for unnamed decode errors.
            proc_p = GetProcAddress(ptrLib, "NeAACDecGetErrorMessage");
            if (proc_p == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("GetProcAddress");
            }
            NeAACDecGetErrorMessage = (NeAACDecGetErrorMessage_Delegate)Marshal.GetDelegateForFunctionPointer(proc_p, typeof(NeAACDecGetErrorMessage_Delegate));



            IntPtr deco = NeAACDecOpen();
            if (deco == System.IntPtr.Zero)
            {
                throw new System.IO.IOException("faacDecOpen");
            }
            return deco;
        }
        protected override void CloseDecoder(System.IntPtr decoder)
        {
            if (decoder == System.IntPtr.Zero)
            {
                return;
            }
            // The close function runs before the library is freed, because its code lives inside
            // that library.
            NeAACDecClose(decoder);
            if (ptrLib != System.IntPtr.Zero)
            {
                FreeLibrary(ptrLib);
                ptrLib = System.IntPtr.Zero;
            }
        }
        protected override int InitDecoder(System.IntPtr decoder, byte[] buff, out int samplerate, out int channels)
        {
            if (buff == null || (buff.Length < 6144))
            {
                throw new System.ArgumentNullException("buff");
            }
            uint sr = 0;
            byte ch = 0;
            int r = 0;

            // The whole array length is passed, so the native side sees at least 6144 bytes.
            r = NeAACDecInit(decoder, buff, (uint)(buff.Length), ref sr, ref ch);
            if (r < 0)
            {
                throw new System.IO.IOException("NeAACDecInit");
            }
            samplerate = (int)sr;
            // The byte channel count is widened to int. For example, a value of 2 stays 2.
            channels = ch;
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

            // A new zeroed struct is passed in. Every field checked below comes from the native
            // call.
            libfaad2.NeAACDecFrameInfo finfo = new libfaad2.NeAACDecFrameInfo();
            IntPtr p = NeAACDecDecode(decoder, ref finfo, buff, (uint)buff.Length);
            // The error code is checked before the pointer, so any nonzero error throws even if a
            // pointer came back.
            if (finfo.error == FAAD_FATAL_ERROR)
            {
                throw new System.IO.IOException("NeAACDecDecode FAAD_FATAL_ERROR");
            }
            else if (finfo.error == FAAD_ERROR)
            {
                throw new System.IO.IOException("NeAACDecDecode FAAD_ERROR");
            }
            else if (finfo.error != 0)
            {
                throw new System.IO.IOException(String.Format("NeAACDecDecode  {0}", Marshal.PtrToStringAnsi(NeAACDecGetErrorMessage(finfo.error))));
            }
            // A zero pointer throws even when the error code is zero.
            if (p == IntPtr.Zero)
            {
                throw new System.IO.IOException(String.Format("NeAACDecDecodeがNULLを返しました。"));
            }
            bytesconsumed = (int)finfo.bytesconsumed;
            // Copies samples * 2 bytes from the returned pointer into a managed array. For
            // example, 2048 samples give 4096 bytes.
            byte[] bytes = new byte[finfo.samples * 2];
            Marshal.Copy(p, bytes, 0, (int)finfo.samples * 2);
            return bytes;
        }
    }
}
