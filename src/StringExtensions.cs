using System.Text.RegularExpressions;

public static class StringExtensions
{
    // Kiểm tra định dạng email hợp lệ hay không
    public static bool IsEmail(this string str) {
        // Only lowercase letters match, because no ignore-case option is set. An address with
        // capitals is rejected.
        string pattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
        return Regex.IsMatch(str, pattern);
    }

    // Kiểm tra password
    public static bool IsPassword(this string str) {
        // Accepts one or more printable ASCII characters, space included. An empty string fails.
        string pattern = @"^[ -~]+$";
        return Regex.IsMatch(str, pattern);
    }

    // Kiểm tra sđt hợp lệ hay không
    public static bool IsMobile(this string str)
    {
        // Requires a leading 0 followed by 9 or 10 digits, so 10 or 11 digits in total.
        string pattern = @"^0\d{9,10}$";
        return Regex.IsMatch(str, pattern);
    }

    // Loại bỏ khoảng trắng trong chuỗi
    public static string ClearWhiteSpace(this string str) {
        // Walks backwards so that removing a character does not shift the indices still to be
        // visited. Only the plain space is removed, not tabs or newlines.
        for (var i = str.Length - 1; i >= 0; i--) {
            if (str.Substring(i, 1) == " ") {
                str = str.Remove(i, 1);
            }
        }
        return str;
    }
}
