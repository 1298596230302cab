using System;
using System.Globalization;
using AppCore;
using Xunit;

namespace Game.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void DelimitedReaderSplitsANestedReply()
		{
			string reply = "(1,abc,(2,def))";
			DelimitedReader reader = new DelimitedReader(ref reply);
			Assert.Equal(1, reader.ReadInt());
			Assert.Equal("abc", reader.ReadToken());
			string inner = reader.ReadToken();
			Assert.Equal("(2,def)", inner);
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
			Assert.Throws<FormatException>(() => reader.ReadInt());
		}

		[Fact]
		public void DelimitedReaderReadsADotDecimalInACommaDecimalCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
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
			for (int i = 0; i < 16; i++) {
				uint value = first.Get();
				Assert.Equal(value, again.Get());
				differs |= value != other.Get();
			}
			Assert.True(differs);
		}
	}
}
