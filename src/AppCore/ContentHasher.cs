using System.Security.Cryptography;

namespace AppCore
{
	// The SHA-1 hash of signed content (licence responses are signed SHA-1 with RSA).
	public class ContentHasher
	{
		public byte[] ComputeHash(byte[] data)
		{
			return SHA1.HashData(data);
		}
	}
}
