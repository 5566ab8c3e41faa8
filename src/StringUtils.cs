/*
 * Static helpers for formatting numbers as text, expanding backslash-u escape sequences, and
 * tokenizing lines of a small code-like text. removeComments and removeEmpty clean a list of lines
 * in place. addCodeSpaces pads operators and '.' with spaces, which splits a decimal number into
 * three tokens, and splitBySpace rejoins any number, dot, number run into one token. The class
 * keeps no state.
 */
using System;
using System.Collections.Generic;

using System.Text.RegularExpressions;

public class StringUtils {

	/// <summary>
	/// Zero and negatives come back with no suffix. The mod-100 check runs first so 11, 12 and 13
	/// in the last two digits take 'th': 112 gives 112th, while 102 gives 102nd.
	/// </summary>
	public static string RankString(int rank) {
		if(rank<=0) {
			return ""+rank;
		}
		int r = rank % 100;
		if(r >= 11 && r <= 13) {
			return rank+"th";
		}
		r = rank % 10;
		if(r == 1) {
			return rank+"st";
		}
		if(r == 2) {
			return rank + "nd";
		}
		if(r == 3) {
			return rank + "rd";
		}
		return rank+"th";
	}

	/// <summary>
	/// Replaces each backslash, capital U and eight characters with the code point they name, which
	/// may become a surrogate pair. The pattern admits any letter, so a non-hex letter makes
	/// int.Parse throw a FormatException.
	/// </summary>
	public static string DecodeUTF16(string text){
		return Regex.Replace(
			text,
			@"\\U(?<Value>[a-zA-Z0-9]{8})", 
			m => char.ConvertFromUtf32(int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber))
		);
	}

	public static string DecodeUTF8(string text){
		return Regex.Replace(
			text,
			@"\\u(?<Value>[a-zA-Z0-9]{4})", 
			m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString()
		);
	}


	/// <summary>
	/// Integer division truncates and never rounds. 12345/100 = 123 gives 12.3k, 456789 gives 456k,
	/// and 1234567/100000 = 12 gives 1.2M. Negative values take the first branch unchanged.
	/// </summary>
	public static string NumericAbbreviation(long number) {
		if(number<10000) {
			return ""+number;
		}

		if(number<100000) {
			number/=100;
			return ""+(number/10)+"."+(number%10)+"k";
		}

		if(number<1000000) {
			number/=1000;
			return ""+number+"k";
		}

		number/=100000;
		return ""+(number / 10)+"."+(number%10)+"M";
	}

	/// <summary>
	/// After every symbol is padded, the last four replacements rejoin two-character comparisons:
	/// '==' first becomes ' =  = ' and is folded back to ' == '.
	/// </summary>
	public static string addCodeSpaces(string line) {
		line = line.Replace("=", " = ");
		line = line.Replace(".", " . ");
		line = line.Replace(">", " > ");
		line = line.Replace("<", " < ");
		line = line.Replace("!", " ! ");
		line = line.Replace("+", " + ");
		line = line.Replace(",", " , ");
		line = line.Replace("[", " [ ");
		line = line.Replace("]", " ] ");
		line = line.Replace("=  =", "==");
		line = line.Replace(">  =", ">=");
		line = line.Replace("<  =", "<=");
		line = line.Replace("!  =", "!=");
		return line;
	}

	/// <summary>
	/// Cuts each line in place at its first '//', including one inside a quoted string.
	/// </summary>
	public static void removeComments(List<string> lines) {
		for(int i=0;i<lines.Count;i++) {
			string s = lines[i]+" ";
			int c = s.IndexOf("//");
			if(c!=-1) {
				s = s.Substring(0, c);
				lines[i]=s;
			}
		}
	}

	/// <summary>
	/// Splits on spaces, skipping empty runs, and lowercases each token.
	/// </summary>
	public static List<string> splitBySpace(string line) {
		List<string> list = new List<string>();
		string s = "";
		for(int i=0;i<line.Length;i++) {
			char k = line[i];
			if(k==' ') {
				if(s.Length>0) {
					list.Add(s.ToLower());
				}
				s="";
			}else{
				s+=k;
			}
		}
		if(s.Length>0) {
			list.Add(s.ToLower());
		}

		// Scans backward while n counts how much of a number, '.', number run has been seen from
		// the right. On a match, ["x","3",".","14"] becomes ["x","3.14"]. Going backward means the
		// two removals never shift indices still to be visited.
		int n = 0;
		for(int i=list.Count-1; i>=0;i--) {
			if(n==0) {
				if(isNumber(list[i])) {
					n++;
				}
			}else if(n==1) {
				if(list[i].Equals(".")) {
					n++;
				}else{
					n=0;
				}
			}else if(n==2) {
				if(isNumber(list[i])) {
					list[i]=list[i]+"."+list[i+2];
					list.RemoveAt(i+1);
					list.RemoveAt(i+1);
					n=0;
				}else{
					n=0;
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Same as splitBySpace, on the given separator and without lowercasing; decimals are rejoined
	/// only when '.' stands as its own token.
	/// </summary>
	public static List<string> splitByChar(string line, char split) {
		List<string> list = new List<string>();
		string s = "";
		for(int i=0;i<line.Length;i++) {
			char k = line[i];
			if(k==split) {
				if(s.Length>0) {
					list.Add(s);
				}
				s="";
			}else{
				s+=k;
			}
		}
		if(s.Length>0) {
			list.Add(s);
		}

		int n = 0;
		for(int i=list.Count-1; i>=0;i--) {
			if(n==0) {
				if(isNumber(list[i])) {
					n++;
				}
			}else if(n==1) {
				if(list[i].Equals(".")) {
					n++;
				}else{
					n=0;
				}
			}else if(n==2) {
				if(isNumber(list[i])) {
					list[i]=list[i]+"."+list[i+2];
					list.RemoveAt(i+1);
					list.RemoveAt(i+1);
					n=0;
				}else{
					n=0;
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Counts leading space characters only; a tab ends the count.
	/// </summary>
	public static int determineIndentLevel(string line) {
		int t = 0;
		for(int i=0;i<line.Length;i++) {
			if(line[i]!=' ') {
				break;
			}
			t++;
		}
		return t;
	}

	/// <summary>
	/// An empty string counts as whitespace, so removeEmpty drops it too.
	/// </summary>
	public static bool isWhitespace(string s) {
		for(int i=0;i<s.Length;i++) {
			if(!Char.IsWhiteSpace(s[i])) {
				return false;
			}
		}
		return true;
	}

	public static void removeEmpty(List<string> lines) {
		// Walks backward so RemoveAt does not shift entries still to be checked.
		for(int i=lines.Count-1;i>=0;i--) {
			if(isWhitespace(lines[i])) {
				lines.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Accepts digits with at most one '.' and one '-' anywhere, so "-", ".", "1-2" and the empty
	/// string all pass.
	/// </summary>
	public static bool isNumber(string s) {
		int dec = 0;
		int neg = 0;
		for(int i=0;i<s.Length;i++) {
			if(s[i]=='.') {
				dec++;
			}else if(s[i]=='-') {
				neg++;
			}else if(s[i]<'0' || s[i]>'9') {
				return false;
			}
		}
		if(dec>1 || neg>1) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns defaultValue instead of throwing when s does not parse.
	/// </summary>
	public static int toInt(string s, int defaultValue) {
		int v;
		if(int.TryParse(s, out v)) {
			return v;
		}
		return defaultValue;
	}

	public static float toFloat(string s, float defaultValue) {
		float v;
		if(float.TryParse(s, out v)) {
			return v;
		}
		return defaultValue;
	}

	public static List<string> SplitByLines(string s) {
		// Keeps empty lines, so text ending in a newline yields a final empty entry.
		string[] array = s.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);
		List<string> lst = new List<string>();
		for(int i=0;i<array.Length; i++) {
			lst.Add(array[i]);
		}
		return lst;
	}

	/// <summary>
	/// Returns the text between the first prefix and the next suffix after it, or null if either is
	/// missing: ("a[b]c", "[", "]") gives "b".
	/// </summary>
	public static string FindString(string s, string prefix, string suffix) {
		int n = s.IndexOf(prefix);
		if(n==-1) {
			return null;
		}
		
		n+=prefix.Length;
		
		int r = s.IndexOf(suffix, n);
		if(r==-1) {
			return null;
		}
		
		return s.Substring(n, r-n);
	}

	/// <summary>
	/// Collects every non-overlapping prefix-to-suffix span, resuming the search after each suffix,
	/// and stops at the first prefix with no suffix after it.
	/// </summary>
	public static List<string> FindStrings(string s, string prefix, string suffix) {
		List<string> lst = new List<string>();
		
		int n = 0;
		while(true) {
			int a = s.IndexOf(prefix, n);
			if(a==-1) {
				return lst;
			}
			a+=prefix.Length;
			
			int b = s.IndexOf(suffix, a);
			if(b==-1) {
				return lst;
			}
			n = b+suffix.Length;
			
			lst.Add(s.Substring(a,b-a));
		}
	}

	/// <summary>
	/// State 0 copies characters and state 1 follows a backslash; on 'u' the two copied characters
	/// are taken back by n-=2, and states 2 to 5 fold four hex digits into rune, written as one
	/// char. The output is never longer than s, so cr needs only s.Length. An escape cut off by the
	/// end of s is dropped, and a non-hex digit makes int.Parse throw.
	/// </summary>
	public static string RemoveUnicodeEscapes(string s) {
		char[] cr = new Char[s.Length];
		
		int state = 0;
		int rune = 0;
		int n = 0;
		for(int i=0;i<s.Length; i++) {
			char c = s[i];
			
			if(state==0) {
				cr[n++]=c;
				if(c=='\\') {
					state=1;
				}
			}else if(state==1) {
				cr[n++]=c;
				if(c=='u') {
					state=2;
					rune=0;
					n-=2;
				}else{
					state=0;
				}
			}else if(state==2) {
				rune = rune<<4;
				rune+=int.Parse(""+c,System.Globalization.NumberStyles.HexNumber);
				state++;
			}else if(state==3) {
				rune = rune<<4;
				rune+=int.Parse(""+c,System.Globalization.NumberStyles.HexNumber);
				state++;
			}else if(state==4) {
				rune = rune<<4;
				rune+=int.Parse(""+c,System.Globalization.NumberStyles.HexNumber);
				state++;
			}else if(state==5) {
				rune = rune<<4;
				rune+=int.Parse(""+c,System.Globalization.NumberStyles.HexNumber);
				state=0;
				cr[n++]=(char)rune;
			}
		}
		
		return new String(cr, 0, n);
	}
}
