/*
 * Provides the Windows side of the pipe transport by opening two existing named pipes, whose names
 * come from the -pipein and -pipeout arguments. WorkingInternal opens the -pipein pipe for reading
 * and the -pipeout pipe for writing. WriteLine sends each line synchronously through WriteFile.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using AppCore;

namespace App.Ipc
{
	public partial class WindowsPipeClient : ProtocolClient
	{
		private IntPtr m_inpointer;
		private IntPtr m_outpointer; 
		/// <summary>
		/// Prefix of the local named-pipe namespace; the argument value is appended to it as the
		/// pipe name.
		/// </summary>
		private static string PIPE_FILE_PATH = "\\\\.\\Pipe\\";

		public override bool Initialize()
		{
			bool result = base.Initialize();
			if (!result){
				return false;
			}
			string commandpipe = null;
			string outputpipe = null;
			string[] commandLines = System.Environment.GetCommandLineArgs();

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
				result = WorkingInternal(commandpipe, outputpipe);
				if (result){
					return true;
				}
			}else {
				GameLog.Print("no pipe args found.");
			}
			return false;
		}
		protected override bool WriteLine(string line) {
			line += "\n";
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] packet = encoding.GetBytes(line);
			uint numberbytes;
			// Synchronous write, since the handle is opened without Overlapped and no OVERLAPPED
			// is passed. A zero result means failure.
			int result = Kernel32Methods.WriteFile(m_outpointer,packet, packet.Length, out numberbytes, IntPtr.Zero);
			GameLog.Print("Written: " + line + " bytes=" + numberbytes);
			if (result==0)
			{
				GameLog.Print("Error: " + Marshal.GetLastWin32Error());
				return false;
			}
			return true;
		}

		bool WorkingInternal(string pipeInName, string pipeOutName)
		{
			string outpipe = PIPE_FILE_PATH + pipeInName;
			GameLog.Print("CreateFile " + outpipe);
			m_inpointer = Kernel32Methods.CreateFile(outpipe, Kernel32Methods.FileAccessRights.GenericRead, Kernel32Methods.FileShareMode.Read, IntPtr.Zero, Kernel32Methods.CreationDisposition.OpenExisting, Kernel32Methods.FileFlagsAndAttributes.Normal, IntPtr.Zero);
			GameLog.Print("CreateFile done " + m_inpointer.ToInt64());
			// CreateFile reports failure as INVALID_HANDLE_VALUE, which is -1, so a negative value
			// means the pipe could not be opened. OpenExisting requires the peer to have created
			// the pipe already.
			if (m_inpointer.ToInt64() < 0)
			{
				return false;
			}
			string inpipe = PIPE_FILE_PATH + pipeOutName;
			GameLog.Print("CreateFile " + inpipe);

			// FileShareMode.None opens the write end for this handle alone.
			m_outpointer = Kernel32Methods.CreateFile(inpipe, Kernel32Methods.FileAccessRights.GenericWrite, Kernel32Methods.FileShareMode.None, IntPtr.Zero, Kernel32Methods.CreationDisposition.OpenExisting, Kernel32Methods.FileFlagsAndAttributes.Normal,  IntPtr.Zero);
			GameLog.Print("CreateFile done " + m_outpointer.ToInt64());
	
			if (m_outpointer.ToInt64() < 0)
			{
				return false;
			}
			return true;
		}

	}
}
