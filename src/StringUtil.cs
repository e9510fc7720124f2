using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public static class StringUtil
{
    public static bool IsNullOrEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    /// <summary>
    /// Trims both ends and folds every inner run of white space into one space. Null stays null.
    /// </summary>
    public static string SmartTrim(this string str)
    {
        if (str == null) return null;
        return Regex.Replace(str.Trim(), @"\s+", " ");
    }

    /// <summary>
    /// The search form of Vietnamese text: lower case, accents removed and đ written as d, e.g.
    /// "Phường Hoàn Kiếm" gives "phuong hoan kiem".
    /// </summary>
    public static string ReplaceVnText(this string str)
    {
        if (str == null) return null;
        var builder = new StringBuilder();
        foreach (var c in str.ToLowerInvariant().Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(c == 'đ' ? 'd' : c);
            }
        }
        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Groups thousands with dots, e.g. 1200 gives "1.200" and -25000 gives "-25.000".
    /// </summary>
    public static string AddDotMoney(long value)
    {
        return value.ToString("#,0", new NumberFormatInfo { NumberGroupSeparator = "." });
    }

    /// <summary>
    /// Turns HTML into display lines, each ending with a line break: one per paragraph, heading,
    /// list item, div or &lt;br&gt;. Bold, italic and underline are kept as rich text, other tags
    /// are dropped and entities decoded. Null gives an empty list.
    /// </summary>
    public static List<string> ParserHTML(string html)
    {
        var lines = new List<string>();
        if (string.IsNullOrEmpty(html)) return lines;
        var text = Regex.Replace(html, @"\s+", " ");
        foreach (var block in Regex.Split(text, @"<br\s*/?>|</?(?:p|div|li|h[1-6]|ul|ol)\b[^>]*>", RegexOptions.IgnoreCase))
        {
            var line = WebUtility.HtmlDecode(Regex.Replace(block, @"<(?!/?[biu]>)[^>]*>", "", RegexOptions.IgnoreCase)).Trim();
            if (line.Length > 0) lines.Add(line + "\n");
        }
        return lines;
    }
}
