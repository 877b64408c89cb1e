/*
 * Parses the expression by recursive descent. Each Parse method handles one precedence level and
 * calls the next tighter one for its operands, in the order or, and, comparison, sum, product,
 * unary, primary, so "1+2*3>6" is read as (1+(2*3))>6 and gives 1. All levels read the shared text
 * and pos, which Eval resets, so Eval is the only entry point. Every parse error is a
 * FormatException that Eval catches.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// Evaluates the numeric criteria expressions the game builds from data (card counts already put in
/// as numbers): numbers, parentheses, + - * / %, the comparisons &gt; &lt; &gt;= &lt;= == !=, and
/// ! &amp;&amp; ||. Comparisons and logic give 1 for true and 0 for false; any non-zero value counts
/// as true. A name left in the text counts as 0.
/// </summary>
public sealed class ExpressionEval
{
	/// <summary>
	/// The expression being read and the index of the next unread character, shared by every parse
	/// method.
	/// </summary>
	private string text;
	private int pos;

	/// <summary>
	/// The value of expression, or 0 when it is empty or malformed (logged).
	/// </summary>
	public float Eval(string expression)
	{
		text = expression ?? string.Empty;
		pos = 0;
		SkipSpaces();
		// Blank or whitespace-only input gives 0 without logging.
		if (pos >= text.Length)
		{
			return 0f;
		}
		try
		{
			float value = ParseOr();
			SkipSpaces();
			// Text left after a complete parse is an error, so "1 2" logs and gives 0.
			if (pos < text.Length)
			{
				throw new System.FormatException("unexpected '" + text[pos] + "' at " + pos);
			}
			return value;
		}
		catch (System.FormatException e)
		{
			Debug.LogError("ExpressionEval: " + e.Message + " in \"" + text + "\"");
			return 0f;
		}
	}

	private float ParseOr()
	{
		float value = ParseAnd();
		while (Accept("||"))
		{
			float right = ParseAnd();
			value = Truth(value != 0f || right != 0f);
		}
		return value;
	}

	private float ParseAnd()
	{
		float value = ParseComparison();
		while (Accept("&&"))
		{
			float right = ParseComparison();
			value = Truth(value != 0f && right != 0f);
		}
		return value;
	}

	private float ParseComparison()
	{
		float value = ParseSum();
		// Comparisons chain left to right on 0/1 results: "3>2>1" becomes (3>2)=1, then 1>1, which
		// is 0.
		while (true)
		{
			// Two-character operators are tried before their one-character prefixes; otherwise
			// ">=" would take ">" and then fail on "=".
			if (Accept(">="))
			{
				value = Truth(value >= ParseSum());
			}
			else if (Accept("<="))
			{
				value = Truth(value <= ParseSum());
			}
			else if (Accept("=="))
			{
				value = Truth(value == ParseSum());
			}
			else if (Accept("!="))
			{
				value = Truth(value != ParseSum());
			}
			else if (Accept(">"))
			{
				value = Truth(value > ParseSum());
			}
			else if (Accept("<"))
			{
				value = Truth(value < ParseSum());
			}
			else
			{
				return value;
			}
		}
	}

	private float ParseSum()
	{
		float value = ParseProduct();
		while (true)
		{
			if (Accept("+"))
			{
				value += ParseProduct();
			}
			else if (Accept("-"))
			{
				value -= ParseProduct();
			}
			else
			{
				return value;
			}
		}
	}

	private float ParseProduct()
	{
		float value = ParseUnary();
		while (true)
		{
			if (Accept("*"))
			{
				value *= ParseUnary();
			}
			else if (Accept("/"))
			{
				value /= ParseUnary();
			}
			else if (Accept("%"))
			{
				value %= ParseUnary();
			}
			else
			{
				return value;
			}
		}
	}

	private float ParseUnary()
	{
		// A '!' that begins "!=" is not read as logical not; "!0" gives 1 and "!5" gives 0.
		if (Peek("!=") == false && Accept("!"))
		{
			return Truth(ParseUnary() == 0f);
		}
		if (Accept("-"))
		{
			return -ParseUnary();
		}
		if (Accept("+"))
		{
			return ParseUnary();
		}
		return ParsePrimary();
	}

	private float ParsePrimary()
	{
		SkipSpaces();
		if (Accept("("))
		{
			float value = ParseOr();
			if (!Accept(")"))
			{
				throw new System.FormatException("missing ')' at " + pos);
			}
			return value;
		}
		int start = pos;
		if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
		{
			// Digits and dots are read as one run, so "1.2.3" reaches float.Parse, which throws a
			// FormatException that Eval logs.
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
			{
				pos++;
			}
			return float.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
		}
		// A backtick may only start a name; the rest of the name is letters, digits or '_'.
		if (pos < text.Length && (char.IsLetter(text[pos]) || text[pos] == '_' || text[pos] == '`'))
		{
			pos++;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
			{
				pos++;
			}
			return 0f;
		}
		throw new System.FormatException(pos < text.Length ? "unexpected '" + text[pos] + "' at " + pos : "unexpected end");
	}

	private static float Truth(bool value)
	{
		return value ? 1f : 0f;
	}

	private void SkipSpaces()
	{
		while (pos < text.Length && char.IsWhiteSpace(text[pos]))
		{
			pos++;
		}
	}

	private bool Peek(string token)
	{
		SkipSpaces();
		// An ordinal match at pos; Peek also skips whitespace, so Accept allows spaces before any
		// token.
		return string.CompareOrdinal(text, pos, token, 0, token.Length) == 0;
	}

	private bool Accept(string token)
	{
		if (!Peek(token))
		{
			return false;
		}
		pos += token.Length;
		return true;
	}
}
