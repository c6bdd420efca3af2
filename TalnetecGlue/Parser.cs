using System;
using System.Collections;
using System.Globalization;

namespace Talnetec.Glue {
	/// <summary>
	/// Expression parameter of the effects, parsed once and calculated as often as asked:
	/// numbers, + - * / with the usual precedence, unary minus, parentheses, the variables t, x
	/// and y (slots 0, 1 and 2), s() sine and c() cosine in radians, and e(n): the current value
	/// of event channel n in the table given by SetSample.
	/// </summary>
	public class Parser {
		/// <summary>Event channel number to value: written by Music and the Synchronizer.</summary>
		public static Hashtable EventChannels = new Hashtable();

		private string expression;
		private int pos;
		private float[] vars = new float[3];
		private Hashtable samples;
		private Func<float> root;

		public Parser(string expression) {
			this.expression = expression;
			root = parseSum();
			if (peek() != '\0')
				fail("unexpected '" + expression[pos] + "'");
		}

		public void SetVar(int slot, float value) {
			vars[slot] = value;
		}

		public void SetSample(Hashtable samples) {
			this.samples = samples;
		}

		public float Calculate() {
			return root();
		}

		private float sample(int channel) {
			if (samples == null || samples[channel] == null)
				return 0f;
			return Convert.ToSingle(samples[channel]);
		}

		private void fail(string what) {
			throw new Exception("can't parse expression \"" + expression + "\" at " + pos + ": " + what);
		}

		/// <summary>The next character that isn't a space, '\0' at the end.</summary>
		private char peek() {
			while (pos < expression.Length && char.IsWhiteSpace(expression[pos]))
				pos++;
			return pos < expression.Length ? expression[pos] : '\0';
		}

		private Func<float> parseSum() {
			Func<float> left = parseProduct();
			for (char op = peek(); op == '+' || op == '-'; op = peek()) {
				pos++;
				Func<float> a = left, b = parseProduct();
				if (op == '+')
					left = () => a() + b();
				else
					left = () => a() - b();
			}
			return left;
		}

		private Func<float> parseProduct() {
			Func<float> left = parseUnary();
			for (char op = peek(); op == '*' || op == '/'; op = peek()) {
				pos++;
				Func<float> a = left, b = parseUnary();
				if (op == '*')
					left = () => a() * b();
				else
					left = () => a() / b();
			}
			return left;
		}

		private Func<float> parseUnary() {
			if (peek() != '-')
				return parsePrimary();
			pos++;
			Func<float> a = parseUnary();
			return () => -a();
		}

		private Func<float> parsePrimary() {
			char c = peek();
			if (char.IsDigit(c) || c == '.') {
				int start = pos;
				while (pos < expression.Length && (char.IsDigit(expression[pos]) || expression[pos] == '.'))
					pos++;
				float number;
				if (!float.TryParse(expression.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
					fail("bad number");
				return () => number;
			}
			if (c == '\0')
				fail("unexpected end");
			pos++;
			Func<float> a;
			switch (c) {
				case '(':
					a = parseSum();
					expect(')');
					return a;
				case 't':
					return () => vars[0];
				case 'x':
					return () => vars[1];
				case 'y':
					return () => vars[2];
				case 's':
					a = parseArgument();
					return () => (float)Math.Sin(a());
				case 'c':
					a = parseArgument();
					return () => (float)Math.Cos(a());
				case 'e':
					a = parseArgument();
					return () => sample((int)a());
			}
			pos--;
			fail("unexpected '" + c + "'");
			return null;
		}

		private Func<float> parseArgument() {
			expect('(');
			Func<float> a = parseSum();
			expect(')');
			return a;
		}

		private void expect(char c) {
			if (peek() != c)
				fail("'" + c + "' expected");
			pos++;
		}
	}
}
