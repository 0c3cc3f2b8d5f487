/*
 * Empty class whose only member is a parameterless constructor.
 */
using System.Windows.Forms;
using radika;

namespace radika.RadioTuner.HIDRadioTuner
{
	class PCA_RCU2Tuner
	{
		public PCA_RCU2Tuner()
		{
		}
	}
}
