/*
 * Declares the Win32 kernel32 entry points and flag enums used to open named pipes by handle and
 * move bytes through them. CreateFile yields the handle that ReadFile, WriteFile and PeekNamedPipe
 * take. The enums are cast straight to the uint arguments, so their values must match the Win32
 * constants exactly. Every import sets SetLastError, so after a zero or invalid return
 * Marshal.GetLastWin32Error gives the failure code.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Ipc
{
	public class Kernel32Methods
	{
		#region Enumerations

		/// <summary>
		/// Combinable access mask. StandardRightsRead, StandardRightsWrite and
		/// StandardRightsExecute share ReadControl's value, so ToString may print any of those
		/// names for that bit.
		/// </summary>
		[Flags]
		public enum FileAccessRights : uint
		{
			Delete = 0x00010000,
			ReadControl = 0x00020000,
			WriteDac = 0x00040000,
			WriteOwner = 0x00080000,
			Synchronize = 0x00100000,
			StandardRightsRequired = 0x000F0000,
			StandardRightsRead = 0x00020000,
			StandardRightsWrite = 0x00020000,
			StandardRightsExecute = 0x00020000,
			StandardRightsAll = 0x001F0000,
			AllSpecificRights = 0x0000FFFF,
			MaximumAllowed=0x01000000,
			AccessSystemSecurity = 0x02000000,
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000,
			GenericExecute = 0x20000000,
			GenericAll=0x10000000
		}

		/// <summary>
		/// Not a flags enum: CreateFile takes exactly one of these values.
		/// </summary>
		public enum CreationDisposition : uint
		{
			CreateNew = 1,
			CreateAlways = 2,
			OpenExisting = 3,
			OpenAlways = 4,
			TruncateExisting = 5
		}

		/// <summary>
		/// Attributes sit in the low bits and open flags in the high bits, so both kinds are ORed
		/// into one argument.
		/// </summary>
		[Flags]
		public enum FileFlagsAndAttributes : uint
		{
			ReadOnly = 0x00000001,
			Hidden = 0x00000002,
			SystemFile     = 0x00000004,
			Directory = 0x00000010,
			Archive = 0x00000020,
			Device = 0x00000040,
			Normal = 0x00000080,
			Temporary = 0x00000100,
			SparseFile = 0x00000200,
			ReparsePoint = 0x00000400,
			Compressed = 0x00000800,
			Offline       = 0x00001000,
			NotContentIndexed       = 0x00002000,
			Encrypted       = 0x00004000,
			WriteThrough       = 0x80000000,
			Overlapped      = 0x40000000,
			NoBuffering      = 0x20000000,
			RandomAccess      = 0x10000000,
			SequentialScan      = 0x08000000,
			DeleteOnClose      = 0x04000000,
			BackupSemantics      = 0x02000000,
			PosixSemantics         = 0x01000000,
			OpenReparsePoint    = 0x00200000,
			OpenNoRecall            = 0x00100000,
			FirstPipeInstance = 0x00080000
		}

		[Flags]
		public enum FileShareMode : uint
		{
			None = 0,
			Read = 1,
			Write = 2,
			Delete = 4
		}

		#endregion Enumerations

		#region Methods

		/// <summary>
		/// Reports the bytes waiting in the pipe without removing them, and returns zero on
		/// failure.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int PeekNamedPipe(IntPtr hNamedPipe,
													 [Out] byte[] lpBuffer,
													int nBufferSize,
													out uint lpBytesRead,
													out uint lpTotalBytesAvail,
													out uint lpBytesLeftThisMessage);
		
		/// <summary>
		/// Returns nonzero on success. Passing IntPtr.Zero for lpOverlapped makes the read
		/// synchronous on a handle opened without Overlapped.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern int ReadFile(
		   IntPtr hFile,
		   [Out] byte[] lpBuffer,
			uint nNumberOfBytesToRead,
		   out uint lpNumberOfBytesRead,
		   IntPtr lpOverlapped );

		[DllImport( "Kernel32.dll", SetLastError = true )]
		public static extern int WriteFile(
		   IntPtr hFile,
		   byte[] lpBuffer,
			int nNumberOfBytesToWrite,
		   out uint lpNumberOfBytesWritten,
		   IntPtr lpOverlapped );

		[DllImport( "Kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true )]
		public static extern IntPtr CreateFile(string pipename, 
								FileAccessRights i_DesiredAccessFlags
								, FileShareMode dwShareMode, 
								IntPtr securityAttributes, 
								CreationDisposition iCreationDesposition, 
								FileFlagsAndAttributes i_FlagsAndAttributes, 
								IntPtr hTemplateFile);

		#endregion Methods
	}

}
