/*
 * Binds C library calls that turn raw pipe descriptors into stdio streams and poll them with
 * select. FdSet builds the bit mask that select reads and rewrites, and TimeVal sets how long it
 * waits. The OpenFlag constants are the integer option values passed to Open.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Ipc
{
	using System;
	using System.Runtime.InteropServices;

	public class NativeMethods
	{
		public const int OpenFlagNonBlock=4;
		public const int OpenFlagReadOnly=0;
		public const int OpenFlagReadWrite=2;
		public const int OpenFlagWriteOnly=1;
		public const int OpenFlagCreate=512;

		/// <summary>
		/// Bit n lives in Bits[n/32] at bit n%32, so descriptor 35 sets bit 3 of Bits[1]. Allocate
		/// must run before any bit method, or Bits is null.
		/// </summary>
		public struct FdSet
		{
			private const int NFDBITS = 32;
			public const int MaxFds = 1024;
			public int[] Bits;

			public void ClearBit(int n)
			{
				Bits[n/NFDBITS] &= ~(1 << (((n)%NFDBITS) & 31));
			}

			public void Allocate()
			{
				Bits = new int[MaxFds];
			}

			public int TestBit(int n)
			{
				return (Bits[n/NFDBITS] & (1 << ((n)%NFDBITS)));
			}

			public void SetBit(int n)
			{
				Bits[n/NFDBITS] |= (1 << (((n)%NFDBITS) & 31));
			}
		}

		/// <summary>
		/// Left at zero, it makes select return at once instead of waiting.
		/// </summary>
		public struct TimeVal
		{
			public long Seconds;    /* seconds */
			public long Microseconds;   /* and microseconds */
		}

		[DllImport ("libc.dylib", EntryPoint="fdopen")]
		public static extern IntPtr FdOpen(int filedes, string mode);

		[DllImport ("libc.dylib", EntryPoint="fwrite")]
		public static extern int FWrite(byte[] ptr, int size, int nitems, IntPtr stream);

		[DllImport ("libc.dylib", EntryPoint="fflush")]
		public static extern int FFlush( IntPtr stream );

		/// <summary>
		/// Returns a null pointer on end of file or error. Otherwise buf holds a NUL-terminated
		/// line of at most n-1 bytes.
		/// </summary>
		[DllImport ("libc.dylib", EntryPoint="fgets")]
		public static extern IntPtr FGets( [Out] byte[] buf,int n, IntPtr stream);

		[DllImport ("libc.dylib", EntryPoint="open")]
		public static extern int Open (string name, int i_iOption);

		[DllImport ("libc.dylib", EntryPoint="close")]
		public static extern int Close (int fd);

		[DllImport ("libc.dylib", EntryPoint="select")]
		public static extern int Select(int n, [In, Out] int[] readfds, IntPtr writefds, IntPtr errorfds, ref TimeVal timeout);

		[DllImport ("libc.dylib", EntryPoint="fclose")]
		public static extern int FClose(IntPtr obj);
	}
}
