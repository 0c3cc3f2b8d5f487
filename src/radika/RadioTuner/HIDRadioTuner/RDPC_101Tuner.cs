/*
 * Declares an empty internal class whose constructor does nothing; no members exist.
 */
using System.Runtime.Remoting;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using DorteRa.Core;
using System.Windows.Threading;

namespace radika.RadioTuner.HIDRadioTuner {
    class RDPC_101Tuner {
        public RDPC_101Tuner() {
        }
    }
}
