using UnityEngine;
using System;
using ProtoBuf;
using ProtoBuf.Meta;

namespace App.Menus
{
	/// <summary>
	/// Abstract class to provide interface for both inherited classes
	/// </summary>
	public abstract class PacketSerializer
	{
		protected PacketSerializer() 
		{ 
		}

		protected int	ReadUInt16	(byte[] data, ref int idx)	
		{ 
			// Reads the two bytes at idx in the machine's byte order, matching WriteUInt16, then
			// moves idx past them.
			ushort result = BitConverter.ToUInt16(data, idx); 
			idx += 2; 
			return result;	
		}
		
		protected void	WriteUInt16(ref byte[] data, ref int idx, int value)
		{
			// The cast keeps only the low 16 bits, so 70000 is stored as 4464. data must already
			// have room at idx+1.
			byte[] array2 = BitConverter.GetBytes((ushort)value); 
			data[idx] = array2[0];
			data[idx+1] = array2[1];
			idx +=2;
		}

		/// <summary>
		/// Load the data from argument. should be implemented by all inherited overriding classes.
		/// </summary>
		/// <param name="data">The byte array with the data.</param>
		public abstract void Deserialize(byte[] data);

		/// <summary>
		/// Gets the length of the data.
		/// </summary>
		public abstract int GetLength();

		/// <summary>
		/// Resets this instance. Should be implemented by all inherited overriding classes.
		/// </summary>
		public abstract void Reset();

		/// <summary>
		/// Returns the data. This can be used to write the data in the ChallengeString, 
		/// to send it to the server, or to write it in a file.
		/// </summary>
		/// <returns>The data.</returns>
		public abstract byte[] Serialize();
	}
}
