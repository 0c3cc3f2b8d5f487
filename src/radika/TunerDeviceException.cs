/*
 * An exception for tuner devices whose MaxConnection flag tells callers the failure came from an
 * AMFReaderMaxConnectionException, whether that exception was passed alone or as the inner cause.
 */
using System;
using DorteRa.Core;

namespace radika
{
    /// <summary>
    /// BaseTunerDeviceとその派生クラスにおいて内部で使用する例外です。
    /// </summary>
    public class TunerDeviceException : CheckedException
    {
        public bool MaxConnection { get; private set; }
        public TunerDeviceException(string mss)
            : base(mss)
        {
        }
        public TunerDeviceException(Exception err)
            : base(err)
        {
            if (err is AMFReaderMaxConnectionException)
            {
                this.MaxConnection = true;
            }
        }
        public TunerDeviceException(string mss, Exception err)
            : base(mss, err)
        {
            if (err is AMFReaderMaxConnectionException)
            {
                this.MaxConnection = true;
            }
        }
        /// <summary>
        /// Overload resolution picks this constructor when the argument's static type is
        /// AMFReaderMaxConnectionException, so the flag is set without a type test.
        /// </summary>
        public TunerDeviceException(AMFReaderMaxConnectionException err)
            : base(err)
        {
            this.MaxConnection = true;
        }
    }
}
