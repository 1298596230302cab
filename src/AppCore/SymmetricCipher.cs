using System;
using System.Security.Cryptography;

namespace AppCore
{
	// Encrypts and decrypts small values with a key (AES-CBC, key and IV derived from the key bytes).
	public class SymmetricCipher
	{
		private readonly Aes aes = Aes.Create();
		private readonly byte[] iv;

		public SymmetricCipher(byte[] key)
		{
			byte[] hash = SHA512.HashData(key);
			aes.Key = hash[..32];
			iv = hash[32..48];
		}

		public byte[] Encrypt(byte[] data, int offset)
		{
			return aes.EncryptCbc(new ReadOnlySpan<byte>(data, offset, data.Length - offset), iv);
		}

		public byte[] Decrypt(byte[] data, int offset)
		{
			return aes.DecryptCbc(new ReadOnlySpan<byte>(data, offset, data.Length - offset), iv);
		}
	}
}
