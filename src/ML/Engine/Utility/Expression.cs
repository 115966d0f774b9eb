/*
 * Compiles a text formula into nested delegates by recursive descent, then evaluates them against
 * named arguments. Parsing is lazy: it happens on the first Evaluate, or on the next one after the
 * formula changes. The Sum, Product, Unary and Atom levels give the usual precedence, with + - * /
 * left-associative. The attribute describes the arguments a marked Expression field expects.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace ML.Engine.Utility
{
	/// A formula over named arguments: numbers, names, + - * / ^, parentheses and unary minus; "" is not set and gives 0.
	[Serializable]
	public class Expression
	{
		[SerializeField] string formula;
		/// <summary>
		/// Holds the text that eval was built from, so a formula changed by deserialization or the
		/// inspector is recompiled on the next Evaluate.
		/// </summary>
		[NonSerialized] string parsed;
		[NonSerialized] Func<Arg[], double> eval;

		Expression() { }

		public Expression(string formula)
		{
			this.formula = formula;
		}

		/// An argument missing from args counts as 0.
		public double Evaluate(params Arg[] args)
		{
			if (eval == null || parsed != formula)
			{
				// A parse error throws a FormatException from here and leaves parsed unchanged, so
				// the next call parses again.
				eval = string.IsNullOrWhiteSpace(formula) ? _ => 0 : new Parser(formula).Parse();
				parsed = formula;
			}
			return eval(args);
		}

		public struct Arg
		{
			public readonly string Name;
			public readonly double Value;

			public Arg(string name, double value)
			{
				Name = name;
				Value = value;
			}
		}

		class Parser
		{
			readonly string s;
			int i;

			public Parser(string s) { this.s = s; }

			public Func<Arg[], double> Parse()
			{
				var f = Sum();
				// Input that no rule consumed is an error, so "2 3" throws rather than returning
				// 2.
				if (Peek() != '\0') throw Error();
				return f;
			}

			char Peek()
			{
				while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
				// Moves i past whitespace, then returns '\0' at the end, which no rule accepts as
				// a token.
				return i < s.Length ? s[i] : '\0';
			}

			FormatException Error() => new FormatException($"Bad expression \"{s}\" at {i}");

			Func<Arg[], double> Sum()
			{
				var l = Product();
				for (char c; (c = Peek()) == '+' || c == '-';)
				{
					i++;
					// The operands are copied to locals because l is reassigned; capturing l
					// itself would make the new delegate call itself.
					var a = l;
					var b = Product();
					// Each pass wraps the previous result, which makes the operators
					// left-associative: 8 - 3 - 2 gives (8 - 3) - 2 = 3.
					l = c == '+' ? x => a(x) + b(x) : x => a(x) - b(x);
				}
				return l;
			}

			Func<Arg[], double> Product()
			{
				var l = Unary();
				for (char c; (c = Peek()) == '*' || c == '/';)
				{
					i++;
					var a = l;
					var b = Unary();
					l = c == '*' ? x => a(x) * b(x) : x => a(x) / b(x);
				}
				return l;
			}

			// Power binds tighter than unary minus and to the right: -2^2 = -4, 2^3^2 = 512.
			Func<Arg[], double> Unary()
			{
				if (Peek() == '-')
				{
					i++;
					var u = Unary();
					return x => -u(x);
				}
				var b = Atom();
				if (Peek() != '^') return b;
				i++;
				// The exponent recurses into Unary, so it may be negated: 2^-1 = 0.5.
				var e = Unary();
				return x => Math.Pow(b(x), e(x));
			}

			Func<Arg[], double> Atom()
			{
				char c = Peek();
				int st = i;
				if (c == '(')
				{
					i++;
					var f = Sum();
					if (Peek() != ')') throw Error();
					i++;
					return f;
				}
				if (char.IsDigit(c) || c == '.')
				{
					while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					// There is no exponent notation, so 1e3 stops at the e and Parse rejects the
					// rest. Extra dots, as in "1.2.3", make double.Parse throw.
					var v = double.Parse(s.Substring(st, i - st), NumberStyles.Float, CultureInfo.InvariantCulture);
					return _ => v;
				}
				if (!char.IsLetter(c) && c != '_') throw Error();
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
				var n = s.Substring(st, i - st);
				return x =>
				{
					// Names match exactly and case-sensitively, and the first matching argument
					// wins when a name repeats.
					foreach (var a in x)
						if (a.Name == n) return a.Value;
					return 0;
				};
			}
		}
	}

	/// Names an argument of the Expression field it marks, with its default and meaning.
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class ExpressionArgumentAttribute : Attribute
	{
		public readonly string Name, Description;
		public readonly double DefaultValue;

		public ExpressionArgumentAttribute(string name, double defaultValue, string description)
		{
			Name = name;
			DefaultValue = defaultValue;
			Description = description;
		}
	}
}
