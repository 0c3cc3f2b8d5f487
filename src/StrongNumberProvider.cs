/*
 * Draws random numbers from one shared cryptographic generator, four fresh bytes per call;
 * NextSingle divides an unsigned draw by 4.29496730E+09, mapping it into about 0 to 1.
 */
using System;
using System.Security.Cryptography;

class StrongNumberProvider
{
	static RNGCryptoServiceProvider csp = new RNGCryptoServiceProvider();

	public uint NextUInt32()
	{
		byte[] bytes = new byte[4];
		csp.GetBytes(bytes);
		return BitConverter.ToUInt32(bytes, 0);
	}

	public int NextInt()
	{
		byte[] bytes = new byte[4];
		csp.GetBytes(bytes);
		return BitConverter.ToInt32(bytes, 0);
	}

	public float NextSingle()
	{
		var num = (float)this.NextUInt32();
		float num2 = 4.29496730E+09F;
		return (num / num2);
	}
}
