/*
 * Compares strings in natural order: digit runs compare by numeric value, and other characters
 * compare one by one, ignoring case.
 */
using System;
using System.Numerics;

public static class ConfigUtils
{
	static Predicate<char> NOT_DIGIT = (char c) => { return !Char.IsDigit(c); };
	
	public static int NaturalSortCompare(String aStr, String bStr)
	{
		int aa, bb;
		int comp = 0;
		// Stops at the first difference or when either string runs out.
		for (aa = 0, bb = 0; comp == 0 && aa < aStr.Length && bb < bStr.Length; )
		{
			if (Char.IsDigit(aStr[aa]) && Char.IsDigit(bStr[bb])) {
				int aEnd = Array.FindIndex(aStr.ToCharArray(), aa, NOT_DIGIT);
				if (aEnd == -1) aEnd = aStr.Length;
				int bEnd = Array.FindIndex(bStr.ToCharArray(), bb, NOT_DIGIT);
				if (bEnd == -1) bEnd = bStr.Length;
				// Runs compare by numeric value, whatever their length, so "a9" sorts before "a10".
				comp = (BigInteger.Parse(aStr.Substring(aa, aEnd - aa)) - BigInteger.Parse(bStr.Substring(bb, bEnd - bb))).Sign;
				aa = aEnd;
				bb = bEnd;
			}
			else {
				// Returns the raw character difference, not -1 or 1.
				comp = Char.ToLower(aStr[aa++]) - Char.ToLower(bStr[bb++]);
			}
		}
		// When one string is a prefix of the other, the longer one sorts later, so "ab" against
		// "abc" gives -1.
		if (comp == 0)
		{
			if (aa < aStr.Length) comp = 1;
			if (bb < bStr.Length) comp = -1;
		}
		return comp;
	}
}
