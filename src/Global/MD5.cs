using System.IO;

// An MD5 digest fed in parts: Update(data)..., then Final().
public class MD5
{
	private readonly MemoryStream data = new MemoryStream();

	public void Update(byte[] bytes)
	{
		data.Write(bytes, 0, bytes.Length);
	}

	public byte[] Final()
	{
		return System.Security.Cryptography.MD5.HashData(data.ToArray());
	}
}
