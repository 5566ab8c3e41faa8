using System.Text;

/// <summary>
/// Turns the glyphs of the keyboard's special keys into the six-character escape codes that
/// Keyboard.DisplayStandardKeyboard looks for, one key slot each. Other characters are left as
/// they are.
/// </summary>
public class Emojify {
	private static string[] glyphs = { "⬆", "⬅", "🔢", "🔡", "🔣", "🙂", "↩" };
	private static string[] codes = { "\\ue988", "\\ue987", "\\ue7f6", "\\ue7f5", "\\ue7f7", "\\ue876", "\\ue98c" };

	public static string emojify(string s) {
		StringBuilder result = new StringBuilder();
		int i = 0;
		while (i < s.Length) {
			int found = -1;
			for (int g = 0; g < glyphs.Length; g++) {
				if (string.CompareOrdinal(s, i, glyphs[g], 0, glyphs[g].Length) == 0) {
					found = g;
					break;
				}
			}
			if (found == -1) {
				result.Append(s[i]);
				i++;
			} else {
				result.Append(codes[found]);
				i += glyphs[found].Length;
			}
		}
		return result.ToString();
	}
}
