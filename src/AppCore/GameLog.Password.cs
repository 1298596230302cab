using System.Text;

namespace AppCore
{
	// The account screens' part of GameLog: the password as it is sent to the game server and kept in the profile.
	public static partial class GameLog
	{
		// the MD5 hash of the UTF-8 password, as lower-case hex
		public static string EncodePassword(string password)
		{
			StringBuilder hex = new StringBuilder();
			// Hashes the UTF-8 bytes. "x2" gives two lower-case hex digits per byte, 32 characters
			// for the 16-byte hash.
			foreach (byte b in System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(password))) {
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
