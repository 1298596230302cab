using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Ipc;
using App.Menus;
using App.Services;
using AppCore;
using Xunit;

namespace Game.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void DelimitedReaderSplitsANestedReply()
		{
			// The outer parentheses are stripped and the nested group comes back whole as one
			// token.
			string reply = "(1,abc,(2,def))";
			DelimitedReader reader = new DelimitedReader(ref reply);
			Assert.Equal(1, reader.ReadInt());
			Assert.Equal("abc", reader.ReadToken());
			string inner = reader.ReadToken();
			Assert.Equal("(2,def)", inner);
			// After the nested group the reply is used up.
			Assert.False(reader.HasMore());
			DelimitedReader nested = new DelimitedReader(ref inner);
			Assert.Equal(2, nested.ReadInt());
			Assert.Equal("def", nested.ReadToken());
		}

		[Fact]
		public void DelimitedReaderRefusesAMalformedNumber()
		{
			string reply = "(x1,abc)";
			DelimitedReader reader = new DelimitedReader(ref reply);
			// The x before the digits makes the number unreadable, and the reader throws rather
			// than skipping it.
			Assert.Throws<FormatException>(() => reader.ReadInt());
		}

		[Fact]
		public void DelimitedReaderReadsADotDecimalInACommaDecimalCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE uses a comma as the decimal mark, and commas here also split fields, so 12.5
			// must be read with a dot whatever the culture. The culture is restored in finally.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try {
				string reply = "(1,nick,12.5)";
				DelimitedReader reader = new DelimitedReader(ref reply);
				reader.ReadInt();
				reader.ReadToken();
				Assert.Equal(12.5, reader.ReadDouble());
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void RandomGeneratorRepeatsItsSequenceForASeed()
		{
			RandomGenerator first = new RandomGenerator(42);
			RandomGenerator again = new RandomGenerator(42);
			RandomGenerator other = new RandomGenerator(43);
			bool differs = false;
			// The same seed gives the same 16 values. Seed 43 must differ from seed 42 somewhere
			// in those 16.
			for (int i = 0; i < 16; i++) {
				uint value = first.Get();
				Assert.Equal(value, again.Get());
				differs |= value != other.Get();
			}
			Assert.True(differs);
		}

		// a key stream advanced to a frame before its first events still reads them
		[Fact]
		public void KeyEventStreamAdvancedBeforeItsFirstEventsKeepsThem()
		{
			KeyEventStream stream = new KeyEventStream();
			stream.AddKey(10, 1, 1f);
			stream.AddKey(20, 1, 0f);
			stream.AddState(10, new Vector3F(1f, 2f, 3f));
			stream.AddState(20, new Vector3F(4f, 5f, 6f));
			// Keys are at 10 and 20. Advancing to 5 passes neither, so 10 is still next and its
			// state still reads.
			stream.AdvanceKeyTo(5);
			stream.AdvanceStateTo(5);
			Assert.Equal(10, stream.PeekKeyFrame());
			Vector3F state;
			Assert.True(stream.ReadState(10, out state));
			Assert.Equal(new Vector3F(1f, 2f, 3f), state);
			// Advancing to 15 passes only the key at 10.
			stream.AdvanceKeyTo(15);
			Assert.Equal(20, stream.PeekKeyFrame());
		}

		private class Floats : FloatCurve
		{
			/// <summary>
			/// Exposes the protected keys so the test can read IsDropped.
			/// </summary>
			public List<CurveKey> Keys { get { return CurveKeys; } }
		}

		private class Vectors : VectorCurve
		{
			public List<CurveKey> Keys { get { return CurveKeys; } }
		}

		// ghost curves: deltas of the original values, the last key held past the end, a single key left as it is
		[Fact]
		public void FloatCurveGivesDeltasAndHoldsItsLastKey()
		{
			Floats curve = new Floats();
			curve.AddKey(0, 1f);
			curve.AddKey(10, 3f);
			curve.AddKey(20, 6f);
			// 30 is past the last key at 20, so 6 is held.
			Assert.Equal(6f, curve.Evaluate(30));
			curve.ToDeltas();
			// Deltas from the original values 1, 3, 6 are 0, 2 (3-1) and 3 (6-3).
			Assert.Equal(new[] { 0f, 2f, 3f }, new[] { curve.Get(0), curve.Get(1), curve.Get(2) });
			Floats single = new Floats();
			single.AddKey(0, 1f);
			single.Simplify(0.5f);
			Assert.False(single.Keys[0].IsDropped);
		}

		// a vector curve with a step: simplifying keeps the last key before the step, so every dropped key stays
		// within the tolerance of the line between the kept keys; an empty curve is left as it is
		[Fact]
		public void VectorCurveSimplifiesWithinToleranceAndHoldsItsLastKey()
		{
			Vectors curve = new Vectors();
			new Vectors().Simplify(0.5f);
			float[] heights = { 0f, 0f, 0f, 0f, 10f, 10f, 10f };
			for (int i = 0; i < heights.Length; i++) {
				curve.AddKey(i, new Vector3F(0f, heights[i], 0f));
			}
			// Frame 9 is past the last key at 6, so the last value is held.
			Assert.Equal(new Vector3F(0f, 10f, 0f), curve.Evaluate(9));
			curve.Simplify(0.5f);
			// Keys 0 and 3 are the ends of the flat part, 4 and 6 of the high part, so the kept
			// keys are 0, 3, 4 and 6.
			Assert.Equal(new[] { false, true, true, false, false, true, false }, curve.Keys.Select(k => k.IsDropped));
		}
	}
}
