/*
 * Registers only the station and program image keys, from the given program and station image URL.
 */
using System;
using DorteRa.Sound;
using DorteRa.Core;
using DorteRa.Core.Radio;

namespace radika
{
	public class RadikaImageReplaceMacro : BaseRadikaReplaceMacro
	{
		public RadikaImageReplaceMacro(RadioProgram radioProgram, String stationImageURL)
		{
            AddImageMacro(radioProgram, stationImageURL);
		}
	}
}
