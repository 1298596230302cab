namespace AdLoading
{
	// The check sum the game server gets after a request's commands: CRC-32 (IEEE), most significant byte first.
	public static class Compressor
	{
		/// <summary>
		/// Only the first length bytes of data are summed. The four bytes come most significant
		/// first, e.g. a sum of 0x12345678 gives 12 34 56 78.
		/// </summary>
		public static void Compute(out byte[] hash, byte[] data, int length)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < length; i++) {
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++) {
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			crc = ~crc;
			hash = new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
		}
	}
}
