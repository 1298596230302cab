/*
 * Holds two dress colours and a dress id for a profile, built either from string settings or from
 * protobuf data. Unity Color is not a proto member, so the serialization callbacks work around it.
 * Before writing, they copy each colour into a three-float array; after writing, they drop the
 * arrays; after reading, they rebuild the colours from the arrays and clear them.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using AppCore;
using App.Menus;
using Magic.Game.Common.Profile;
using UnityEngine;
using System.Collections.Generic;

namespace App.Menu
{
	[ProtoContract]
	public class DressData : MarginData
	{
		public DressData()
		{
		}

		public DressData(IDictionary<string, string> settings)
		{
			string text;
			// If the key is missing, or ColorFromString rejects the text with a format or overflow
			// error, the colour stays at its default.
			if (settings.TryGetValue("DressColor1", out text))
			{
				try
				{
					this.DressColor1 = XmlProfile.ColorFromString(text);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			if (settings.TryGetValue("DressColor2", out text))
			{
				try
				{
					this.DressColor2 = XmlProfile.ColorFromString(text);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			string text2;
			if (settings.TryGetValue("Dress", out text2))
			{
				// A non-numeric value leaves DressId at 0, because int.TryParse zeroes its out
				// argument on failure.
				int.TryParse(text2, out this.DressId);
			}
		}

		[OnDeserialized]
		private void OnDeserialized()
		{
			// Only r, g and b are stored, so rebuilt colours always have alpha 1.
			this.DressColor1 = new Color(this.dressColor1Values[0], this.dressColor1Values[1], this.dressColor1Values[2]);
			this.DressColor2 = new Color(this.dressColor2Values[0], this.dressColor2Values[1], this.dressColor2Values[2]);
			this.dressColor2Values = null;
			this.dressColor1Values = null;
		}

		[OnSerialized]
		private void OnSerialized()
		{
			this.dressColor1Values = null;
			this.dressColor2Values = null;
		}

		[OnSerializing]
		private void OnSerializing()
		{
			this.dressColor1Values = new float[3];
			this.dressColor2Values = new float[3];
			this.dressColor1Values[0] = this.DressColor1.r;
			this.dressColor1Values[1] = this.DressColor1.g;
			this.dressColor1Values[2] = this.DressColor1.b;
			this.dressColor2Values[0] = this.DressColor2.r;
			this.dressColor2Values[1] = this.DressColor2.g;
			this.dressColor2Values[2] = this.DressColor2.b;
		}

		[ProtoMember(4)]
		public int DressId;

		public Color DressColor1;

		public Color DressColor2;

		[ProtoMember(2)]
		private float[] dressColor1Values;

		[ProtoMember(3)]
		private float[] dressColor2Values;
	}
}
