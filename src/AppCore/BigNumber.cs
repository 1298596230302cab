using System;
using System.Globalization;
using System.Numerics;

namespace AppCore
{
	// A non-negative whole number of any size, from text in a radix (10 or 16) or from big-endian bytes.
	public class BigNumber
	{
		public readonly BigInteger Value;

		public BigNumber(string text, int radix)
		{
			Value = radix == 16 ? BigInteger.Parse("0" + text, NumberStyles.HexNumber, CultureInfo.InvariantCulture) : BigInteger.Parse(text, CultureInfo.InvariantCulture);
		}

		public BigNumber(byte[] bigEndian)
		{
			Value = new BigInteger(bigEndian, true, true);
		}
	}
}
