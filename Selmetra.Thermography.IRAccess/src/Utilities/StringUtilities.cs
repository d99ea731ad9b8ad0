using System;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;

using System.Text; /* StringBuilder */
using System.Text.RegularExpressions; /* Regex */

using Newtonsoft.Json; // This class relies on library - Newtonsoft.Json.dll

namespace Selmetra.Thermography.IRAccess.Utilities
{
	public class StringUtilities
	{
		public static string FixedBufferToString(ushort[] src)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < src.Length; i++)
			{
				if (src[i] != 0)
					sb.Append((char)(src[i]));
			}
			return sb.ToString();
		}

        public static bool ParseSizeEncodingFilename(string s, out Size result)
        {
            Size sz;
            try
            {
                int width;
                int height;
                string sheight = string.Empty;
                var widthHex = s.Substring(0, 4);
                sheight = s.Substring( 4, 4);
                width = int.Parse(widthHex, System.Globalization.NumberStyles.HexNumber);
                height = int.Parse(sheight, System.Globalization.NumberStyles.HexNumber);

                sz = new Size(width, height);
                result = sz;
                return true;
            }
            catch { }

            result = new Size(-1,-1);
            return false;
        }

        /*  Encode IR Image Width and Height into file name return new file name */
        public static string EncodingSizeIntoFilename(Size sz, string extensionWithPeriod)
        {
            try
            {
                string sWidth = sz.Width.ToString("X4");
                string sHeight = sz.Height.ToString("X4");
                string output_itmp = sWidth + sHeight + extensionWithPeriod;

                return output_itmp;
            }
			catch { }
            return string.Empty;
        }


        /* https://stackoverflow.com/questions/49611895/convert-char-array-to-string-with-utf8-encoding */
        public static string FWCSStringToCLRString(byte[] value)
        {
            var s = System.Text.Encoding.UTF8.GetString(value);
            for (int i = 0; i < s.Length; ++i)
            {
                if (s[i] == '\0')
                {
                    s = s.Substring(0, i);
                    break;
                }
            }

            return s;
        }

        /* Escape any characters JSON requires (few but critical). Also includes
         * a character ">" that at least at one point Spotfire did not like - so translate. */
        /* List from http://json.org/ */
        /* \b  Backspace (ascii code 08) */
        /* \f  Form feed (ascii code 0C) */
        /* \n  New line */
        /* \r  Carriage return */
        /* \t  Tab */
        /* \u Unicode hex- left the \u i.e. no enquoting */
        /* \"  Double quote */
        /* \\  Backslash */
        /* No enquoting for / character. */
        public static string JsonEnquote(string s)
        {
            if (s == null || s.Length == 0)
                return "\"\"";

            char c;
            int i;            
            int len = s.Length;
            StringBuilder sb = new StringBuilder(len + 4);

            sb.Append('"');
            for (i = 0; i < len; i += 1)
            {
                c = s[i];

                /* Convert ">" character because it is not supported
                 * i.e. Spotfire Text Area controls did not render 
                 * ">" characters - consider user input.                   */
                if ((c == '\\') || (c == '"') || (c == '>'))
                {
                    sb.Append('\\');
                    sb.Append(c);
                }
                else if (c == '\b')
                    sb.Append("\\b");
                else if (c == '\t')
                    sb.Append("\\t");
                else if (c == '\n')
                    sb.Append("\\n");
                else if (c == '\f')
                    sb.Append("\\f");
                else if (c == '\r')
                    sb.Append("\\r");
                else if (Char.GetNumericValue(c) < Char.GetNumericValue(' '))
                {
                    string t = new string(c, 1);
                    t = "000" + int.Parse(t, System.Globalization.NumberStyles.HexNumber).ToString();
                    sb.Append("\\u" + t.Substring(t.Length - 4));
                }
                else
                    sb.Append(c);
            }
            sb.Append('"');

            return sb.ToString();
        }

        /* For strings received from Json unclear how deep they can be nested - thus may need more work. */
        /* Remove escapes from Json escaped strings for control characters b, t, n, f, r, u or \\  2020-09-15 */
        public static string JsonDequote(string s)
        {
            if (s == null || s.Length == 0)
                return "\"\"";

            char c , d;
            int i;
            int len = s.Length;
            StringBuilder sb = new StringBuilder(len + 4);

            sb.Append('"');
            for (i = 0; i < len; i++)
            {
                c = s[i];
                d = (i + 1 < len) ? s[i + 1] : '\0';

                if (c == '\\')
                {
                    if (d == 'b' || d == 't' || d == 'n' || d == 'f' || d == 'r')
                    {
                        sb.Append(d == 'b' ? '\b' : d == 't' ? '\t' : d == 'n' ? '\n' : d == 'f' ? '\f' : '\r');
                        i++;                  
                    }
                    /* If the next characters are a double escaped \\ convert to single as single escaped, extract the following four hex characters, translate to int, write a unicode character 
                     * only intended for complex UI strings which may contain extended special character sets */
                    else if (d == '\\')
                    {
                        StringBuilder sd = new StringBuilder();
                        i = i + 2;
                        /* Need to user StringBuilder */
                        for (int j = 0; j < 4; j++)
                        {
                            sd.Append(s[i]);
                            i++;
                        }
                        int h = int.Parse(sd.ToString(), System.Globalization.NumberStyles.HexNumber);
                        sb.Append((char)h);
                    }
                    else
                        sb.Append(c);
                }
                else
                    sb.Append(c);
            }
            sb.Append('"');

            return sb.ToString();
        }



        /* Screen strings for patterns taken from Hero, User, Serial and Hostname - generic class for any string detection
         * Used for Camera Name to detect names that cannot be changed */
        /* Return true if any element Any() matches a pattern list*/
        public static bool StringMatchesRegularExpression(string[] stringList, string pattern)
        {
            bool isMatch = false;

            foreach (string s in stringList)
            {
                if (StringMatchesRegularExpression(s, pattern))
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }

        /* Return true if string s matches any element in pattern list [array] */
        public static bool StringMatchesRegularExpression(string s, string[] patternList)
        {
            bool isMatch = false;

            foreach (string p in patternList)
            {
                if (StringMatchesRegularExpression(s, p))
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }

        /* Return true if pattern matched false if no pattern match */
        public static bool StringMatchesRegularExpression(string s, string pattern)
        {
            bool isMatch = false;
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            if (regex.Match(s).Success)
                isMatch = true;

            return isMatch;
        }

        public static string[] Slice(string[] stringList, int newFirstIndex)
        {
            string[] newList = new string[stringList.Length - newFirstIndex];
            int ndx = 0;
            for(int i = newFirstIndex; i < stringList.Length; i++)
            {
                newList[ndx++] = stringList[i];
            }
            return newList;
        }

        /* Helper utility used to retrieve specific string from more complicated Mkv title which encode multiple by reference streams in a single Mkv file title but strings are Json format */
        /* Return string if it exists otherwise empty string */
        public static string GetJsonStringValue(string originalJson, string blockName, string fieldName)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(originalJson))
            {
                /* Get all Json available */
                Dictionary<string, object> sourceJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(originalJson);
                object dO = null;
                string s = string.Empty;

                /* Get a requested block ["Tag0", "Tag1", ..] */
                if (sourceJson.TryGetValue(blockName, out dO))
                {
                    s = dO.ToString();
                    /* Retrieve the requested field from the block {"stream": "1/6"} */                    
                    Dictionary<string, string> blockJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(s);

                    if (blockJson.TryGetValue(fieldName, out s))
                    {
                        result = s;
                    }
                }
            }
            return result;
        }


        public static string FormatIPAddress(uint value)
        {
            StringBuilder stb = new StringBuilder();

            stb.Append(((value >> 24) & 0xff).ToString("D3") + ".");
            stb.Append(((value >> 16) & 0xff).ToString("D3") + ".");
            stb.Append(((value >> 8) & 0xff).ToString("D3") + ".");
            stb.Append(((value) & 0xff).ToString("D3"));

            return stb.ToString();
        }
    }
}
