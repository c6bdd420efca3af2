/*
 * Checks Parser's arithmetic, its numbered variable slots, e() channels from a Hashtable given to
 * SetSample, and the errors its constructor throws.
 */
using System;
using System.Collections;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests {
	public class ParserTests {
		[Fact]
		public void OperatorsKeepTheirPrecedence() {
			// 2 + 12 - 2 = 12.
			Assert.Equal(12f, new Parser("2+3*4-10/5").Calculate());
			Assert.Equal(6f, new Parser("-2*-3").Calculate());
			Assert.Equal(-9f, new Parser("-(1+2) * 3").Calculate());
			// Left to right: (8 / 4) / 2 = 1.
			Assert.Equal(1f, new Parser("8/4/2").Calculate());
			Assert.Equal(0.25f, new Parser(".5*0.5").Calculate());
		}

		[Fact]
		public void VariablesAndFunctionsReadTheirSlotsOnEveryCalculate() {
			Parser p = new Parser("s(t)*10 + c(x) + y");
			// Slots 0, 1 and 2 at π/2, 0 and 3 make 10 + 1 + 3 = 14; raising slot 2 by 2 raises
			// the result by 2.
			p.SetVar(0, (float)Math.PI / 2);
			p.SetVar(1, 0);
			p.SetVar(2, 3);
			Assert.Equal(14f, p.Calculate(), 4);
			p.SetVar(2, 5);
			Assert.Equal(16f, p.Calculate(), 4);
		}

		[Fact]
		public void EventChannelsComeFromTheGivenTableAndAreZeroWithoutAValue() {
			Parser p = new Parser("e(1+1)*10+e(3)");
			Assert.Equal(0f, p.Calculate());
			Hashtable channels = new Hashtable();
			channels[2] = 0.5f;
			p.SetSample(channels);
			Assert.Equal(5f, p.Calculate());
			// The table is read at each Calculate, not copied: key 3, added afterwards and even as
			// a double, adds 1 to give 6.
			channels[3] = 1.0;
			Assert.Equal(6f, p.Calculate());
		}

		[Theory]
		[InlineData("1+")]
		[InlineData("(1+2")]
		[InlineData("2 3")]
		[InlineData("t*q")]
		[InlineData("s 1")]
		[InlineData("1..2")]
		public void ExpressionThatDoesNotParseThrowsNamingIt(string expression) {
			Exception e = Assert.ThrowsAny<Exception>(() => new Parser(expression));
			Assert.Contains("\"" + expression + "\"", e.Message);
		}
	}
}
