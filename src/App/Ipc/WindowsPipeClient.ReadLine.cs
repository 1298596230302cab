/*
 * Reads one line from the pipe a byte at a time, keeping its '\n'; a failed or empty read returns
 * true only for partial text.
 */
using System.Text;

namespace App.Ipc
{
	public partial class WindowsPipeClient
	{
		protected override bool ReadLine(out string o_line) {
			o_line = string.Empty;
			byte[] packet = new byte[1];
			uint numberbytes;
			while (Kernel32Methods.ReadFile(m_inpointer, packet, 1, out numberbytes, System.IntPtr.Zero) != 0 && numberbytes == 1) {
				o_line += Encoding.ASCII.GetString(packet);
				if (packet[0] == (byte)'\n') {
					return true;
				}
			}
			return o_line.Length > 0;
		}
	}
}
