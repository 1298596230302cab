using System;
using System.Numerics;

namespace AppCore
{
	// The raw RSA public key operation on one block: input^exponent mod modulus. An input block is as long as the
	// modulus; the output (one byte shorter) is written right-aligned, big-endian.
	public class BlockDecryptor
	{
		private readonly BigInteger exponent;
		private readonly BigInteger modulus;
		private readonly int bits;

		public BlockDecryptor(BigNumber exponent, BigNumber modulus)
		{
			this.exponent = exponent.Value;
			this.modulus = modulus.Value;
			bits = (int)modulus.Value.GetBitLength();
		}

		public BlockDecryptor(BigNumber exponent, BigNumber modulus, bool forEncryption) : this(exponent, modulus)
		{
		}

		// the input block size
		public int a()
		{
			return (bits + 7) / 8;
		}

		public int GetOutputSize()
		{
			return (bits - 1) / 8;
		}

		public int A()
		{
			return GetOutputSize();
		}

		public int ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
		{
			byte[] block = new byte[a()];
			Array.Copy(input, inputOffset, block, 0, Math.Min(block.Length, input.Length - inputOffset));
			byte[] result = BigInteger.ModPow(new BigInteger(block, true, true), exponent, modulus).ToByteArray(true, true);
			int length = GetOutputSize();
			int skip = Math.Max(result.Length - length, 0);
			Array.Clear(output, outputOffset, length);
			Array.Copy(result, skip, output, outputOffset + length - (result.Length - skip), result.Length - skip);
			return length;
		}

		public int a(byte[] input, int inputOffset, byte[] output, int outputOffset)
		{
			return ProcessBlock(input, inputOffset, output, outputOffset);
		}
	}
}
