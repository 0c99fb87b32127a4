/*
 * Static, lenient readers for fields of a JSON token. Each returns the caller's default when the
 * node or key is missing, and accepts values stored either as native JSON types or as text. The
 * numeric readers share one scheme: turn the token into a string, skip leading characters until a
 * digit or minus sign, then TryParse. If nothing numeric is found or parsing fails, the default is
 * returned.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class JsonHelper
{
    public static string GetString(JToken node, string key, string defaultVal = "")
    {
        if (node == null || node[key] == null)
        {
            return defaultVal;
        }
        // Non-string tokens such as numbers or objects come back as their JSON text.
        if (node[key].Type == JTokenType.String)
        {
            return (string)node[key];
        }
        else
        {
            return node[key].ToString();
        }
    }

    public static float GetFloat(JToken node, string key, float defaultVal = 0.0f)
    {
        if (node == null || node[key] == null)
        {
            return defaultVal;
        }
        string szStringVal = string.Empty;
        if (node[key].Type == JTokenType.String)
        {
            szStringVal = (string)node[key];
        }
        else
        {
            // Formatting.None keeps a non-string token on one line; the number 3.5 becomes the
            // text 3.5.
            szStringVal = node[key].ToString(Formatting.None);
        }


        // check if it is a int literal
        var length = szStringVal.Length;
        int nBegin = 0;
        // Example: "x12.5" skips the x and parses 12.5, while "abc" has no digit or minus, so the
        // default is returned. Only leading characters are skipped, so trailing text such as
        // "12px" fails TryParse and also gives the default.
        for (; nBegin < length; nBegin++)
        {
            if (char.IsDigit(szStringVal[nBegin]) || szStringVal[nBegin] == '-') break;
        }
        if (nBegin >= length) return defaultVal;

        if (nBegin > 0) szStringVal = szStringVal.Substring(nBegin);

        float val = defaultVal;
        // Invariant culture makes the dot the decimal separator on any device locale, and
        // AllowThousands accepts comma grouping, so "1,234.5" reads as 1234.5.
        if (!float.TryParse(szStringVal, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) val = defaultVal;
        return val;
    }

    public static int GetInt(JToken node, string key, int defaultVal = 0)
    {
        if (node == null || node[key] == null)
        {
            return defaultVal;
        }
        // Native integers are cast directly. A float token falls through to text, where "2.5"
        // fails int parsing and gives the default.
        if (node[key].Type == JTokenType.Integer)
        {
            return (int)node[key];
        }
        string szStringVal = string.Empty;
        if (node[key].Type == JTokenType.String)
        {
            szStringVal = (string)node[key];
        }
        else
        {
            szStringVal = node[key].ToString();
        }


        // check if it is a int literal
        var length = szStringVal.Length;
        int nBegin = 0;
        for (; nBegin < length; nBegin++)
        {
            if (char.IsDigit(szStringVal[nBegin]) || szStringVal[nBegin] == '-') break;
        }
        if (nBegin >= length) return defaultVal;

        if (nBegin > 0) szStringVal = szStringVal.Substring(nBegin);

        int val = defaultVal;
        if (!int.TryParse(szStringVal, out val)) val = defaultVal;
        return val;
    }

    public static long GetLong(JToken node, string key, long defaultVal = 0)
    {
        if (node == null || node[key] == null)
        {
            return defaultVal;
        }
        if (node[key].Type == JTokenType.Integer)
        {
            return (long)node[key];
        }
        string szStringVal = node[key].ToString();


        // check if it is a int literal
        var length = szStringVal.Length;
        int nBegin = 0;
        for (; nBegin < length; nBegin++)
        {
            if (char.IsDigit(szStringVal[nBegin]) || szStringVal[nBegin] == '-') break;
        }
        if (nBegin >= length) return defaultVal;

        if (nBegin > 0) szStringVal = szStringVal.Substring(nBegin);

        long val = defaultVal;
        if (!long.TryParse(szStringVal, out val)) val = defaultVal;
        return val;
    }

    public static bool GetBool(JToken node, string key, bool defaultVal = false)
    {
        if (node == null || node[key] == null)
        {
            return defaultVal;
        }
        // Integers mean true unless zero, so 1 and -3 are true; other token types use Json.NET's
        // explicit bool conversion.
        if (node[key].Type == JTokenType.Integer)
        {
            return (int)node[key] != 0 ? true : false;
        }

        return (bool)node[key];
    }

    public static Color GetColor(JToken node, string key, Color defaultVal)
    {
        string szHexColor = GetString(node, key, string.Empty);
        // Expects exactly six hex digits, RRGGBB, with no leading #. Any other length, or a pair
        // that makes byte.Parse throw, gives the default. For example, "FF8000" gives r = 1, g ≈
        // 0.502 and b = 0, with alpha 1.
        if (szHexColor.Length != 6)
        {
            return defaultVal;
        }

        try
        {
            byte r = byte.Parse(szHexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(szHexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(szHexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color(r / 255f, g / 255f, b / 255f);
        }
        catch (Exception)
        {
        }

        return defaultVal;
    }
}
