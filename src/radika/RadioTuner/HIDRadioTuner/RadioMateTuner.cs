/*
 * Declares RadioMateTuner, whose only constructor takes no arguments and does nothing.
 */
using DirectShowLib;
using radika.Sound;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika.RadioTuner.HIDRadioTuner
{
	class RadioMateTuner
	{
		public RadioMateTuner()
		{

		}
	}
}
