/*
 * Decodes each "%" followed by two hex digits into the single char with that code, so "a%41b"
 * becomes "aAb"; "+" and all other characters pass through unchanged.
 */
using System;
using System.Text;
using System.Globalization;

namespace Download {
class Util {

	public static String UrlDecode(String s) {
		StringBuilder result = new StringBuilder();
		int i=0;
		int k;
		do {
			k = s.IndexOf("%", i);
			if(k != -1) {
				result.Append(s.Substring(i, k-i));
				string h = s.Substring(k+1, 2);
				result.Append((char)int.Parse(h, NumberStyles.HexNumber));
				i = k+3;
			}
		} while(k != -1);
		result.Append(s.Substring(i));
		return result.ToString();
	}
}
}
