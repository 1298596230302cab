/*
 * Provides the pipe transport over two already-open file descriptors, whose numbers come from the
 * -pipein and -pipeout command-line arguments. Initialize parses the numbers and wraps each
 * descriptor in a stdio stream. ReadLine polls the input descriptor with a zero-timeout select
 * before reading with fgets, and WriteLine writes and flushes through the output stream. Release
 * closes the streams and falls back to closing any raw descriptor that never got a stream.
 */
using System;
using System.Text;

namespace App.Ipc
{
	using System;
	using AppCore;

	public class UnixPipeClient : ProtocolClient
	{
		private IntPtr fd_in;
		private IntPtr fd_out;

		/// <summary>
		/// Raw descriptor numbers, -1 when none is held.
		/// </summary>
		private int m_quiticfiledes=-1;
		private int m_quitocfiledes=-1;

		/// <summary>
		/// fclose also closes the descriptor under the stream, so the descriptor field is reset to
		/// avoid a second close. The raw close runs only when no stream was made for that
		/// descriptor.
		/// </summary>
		public override bool Release()
		{
			if (fd_in != IntPtr.Zero) {
				NativeMethods.FClose(fd_in);
				fd_in = IntPtr.Zero;
				m_quiticfiledes = -1;	// fclose closed it
			}
			if (fd_out != IntPtr.Zero){
				NativeMethods.FClose(fd_out);
				fd_out = IntPtr.Zero;
				m_quitocfiledes = -1;	// fclose closed it
			}
			if (m_quiticfiledes >= 0) {
				NativeMethods.Close(m_quiticfiledes);
				m_quiticfiledes = -1;
			}
			if (m_quitocfiledes >= 0) {
				NativeMethods.Close(m_quitocfiledes);
				m_quitocfiledes = -1;
			}
			return base.Release();
		}

		public override bool Initialize()
		{
			bool result = base.Initialize();
			if (!result){
				return false;
			}
			string commandpipe = null;
			string outputpipe = null;
			string[] commandLines = System.Environment.GetCommandLineArgs();

			// Stops one short of the end so every flag has a value after it; a flag in the last
			// position is ignored.
			for (int i =0; i < commandLines.Length-1; ++i)
			{
				if (commandLines[i].Equals("-pipein"))
				{
					i+=1;
					commandpipe = commandLines[i];

				}
				if (commandLines[i].Equals("-pipeout"))
				{
					i+=1;
					outputpipe = commandLines[i];

				}
			}
			if (!string.IsNullOrEmpty(commandpipe ) && !string.IsNullOrEmpty(outputpipe)){ 
				int commandpipeid;
				result=int.TryParse(commandpipe,out commandpipeid);
				int outputpipeid;
				result&=int.TryParse(outputpipe,out outputpipeid);
				if (!result){
					GameLog.Print("could not parse pipe argument.");
					return false;
				}
				result = ConnectInternal(commandpipeid, outputpipeid);
				if (result){
					return true;
				}
			}else {
				GameLog.Print("no pipe args found.");
			}
			return false;
		}
		/// <summary>
		/// Returns true with an empty line when nothing is ready to read.
		/// </summary>
		protected override bool ReadLine(out string o_line) {
			o_line=string.Empty;
			NativeMethods.FdSet readfds = new NativeMethods.FdSet();
			readfds.Allocate();
			readfds.SetBit(m_quiticfiledes);
			NativeMethods.TimeVal tv = new NativeMethods.TimeVal();

			// nfds is the highest descriptor plus one. The zeroed TimeVal makes select return at
			// once.
			int result = NativeMethods.Select(m_quiticfiledes + 1, readfds.Bits, IntPtr.Zero, IntPtr.Zero, ref tv); 
			if (result < 0) {
				GameLog.LogError("select error: "+result);
				return false;
			}else if (result > 0) {
				byte[] packet = new byte[512];
				// Reads at most 511 bytes and stops after a newline, so one call returns at most
				// one line or part of one.
				IntPtr returnstring = NativeMethods.FGets( packet, 512, fd_in);
				if (returnstring == IntPtr.Zero) {
					GameLog.LogError("could not read from pipe.");
					return false;
				}
				ASCIIEncoding encoding = new ASCIIEncoding();
				string codestr = encoding.GetString(packet);
				int endstr = codestr.IndexOf('\0');
				if (endstr >= 0)
				{
					codestr=codestr.Substring(0,endstr);
					// A NUL at 511 means the buffer filled. The rest of a long line comes on the
					// next call and is joined through PartialLine.
					if (endstr >= 511){
						GameLog.Warning("pipe data reached limit -> the data might be capped and/or turn up some the next time we read");
					}
				}
				o_line+=codestr;
			}
			return true;
		}
		protected override bool WriteLine(string line) {
			line += "\n";
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] packet = encoding.GetBytes(line);
			int result = NativeMethods.FWrite(packet, 1, packet.Length, fd_out);
			if (result < 0) {
				GameLog.LogError("Error writing pipe: "+result);
				return false;
			}
			NativeMethods.FFlush(fd_out);
			return true;
		}

		bool ConnectInternal(int ix, int ox)
		{
			// Fails early only when both numbers are negative; otherwise the result of fdopen
			// decides.
			if (ix < 0 && ox < 0)
			{
				GameLog.LogError("pipes are wrong.");
				return false;
			}

			m_quiticfiledes = ix;
			m_quitocfiledes = ox;

			fd_in = NativeMethods.FdOpen(ix, "r");
			fd_out = NativeMethods.FdOpen(ox, "w");
			if (fd_in == IntPtr.Zero || fd_out == IntPtr.Zero)
			{
				GameLog.LogError("fdopen failed.");
				return false;
			}
			return true;
		}


	}
}
