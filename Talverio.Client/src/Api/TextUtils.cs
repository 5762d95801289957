/*
 * Stateless text helpers for requests and display. Every byte conversion here uses UTF-8, and URL
 * encoding builds on Uri.EscapeDataString with further escaping.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Talverio.Api
{
	public class TextUtils
    {
	    /// <summary>
	    /// Upper-cases a matched escape, so "%2f" becomes "%2F".
	    /// </summary>
	    private static MatchEvaluator mMatchEvaluator = delegate(Match m) { return m.Value.ToUpper(); };
	
	    public static string Base64Encode (string toEncode)
	    {
		    byte[] bytes = Encoding.UTF8.GetBytes(toEncode);
		    return Convert.ToBase64String(bytes);
	    }

	    public static string Base64Decode (string toDecode)
	    {
		    byte[] bytes = Convert.FromBase64String(toDecode);
		    return Encoding.UTF8.GetString(bytes);
	    }

	    public static byte[] ToBytes(string text)
	    {
		    return Encoding.UTF8.GetBytes (text);
	    }

	    public static string ToString (byte[] bytes)
	    {
		    return Encoding.UTF8.GetString (bytes);
	    }
	
	    /// <summary>
	    /// Null or empty input gives an empty string; "a b(c)~" becomes "a%20b%28c%29~".
	    /// </summary>
	    public static string UrlEncode(string parameter)
	    {
		    if (String.IsNullOrEmpty(parameter))
			    return String.Empty;

            // First perform the default escaping for .NET 3.5
            string escaped = Uri.EscapeDataString(parameter);

            // Now ensure we have a valid URL encoding by upper-casing any escaped entities
            // and encoding extra values not done by default, check the following IETF RFC for more details.
            // Check more information about this function from RFC 3986
            // http://www.ietf.org/rfc/rfc3986.txt
            escaped = Regex.Replace(escaped, "(%[0-9a-f][0-9a-f])", mMatchEvaluator);
            escaped = escaped
				.Replace("(", "%28")
				.Replace(")", "%29")
				.Replace("$", "%24")
				.Replace("!", "%21")
				.Replace("*", "%2A")
				.Replace("'", "%27");
            
            // Turns an escaped tilde back into a literal '~'.
            escaped = escaped.Replace("%7E", "~");
		    return escaped;
	    }

	    public static string HumanReadableSizeInBytes(ulong size) {
		    return HumanReadableSizeInBytes((long)size);
		}

	    /// <summary>
	    /// Uses binary units: 1536 gives "1.5KB" and 3221225472 gives "3GB". Sizes below 1024 print
	    /// as a plain count, showDecimal false rounds to whole units, and the decimal separator
	    /// follows the current culture.
	    /// </summary>
	    public static string HumanReadableSizeInBytes(long size, bool showDecimal = true) {
		    string fmt = showDecimal ? "{0:0.##}" : "{0:0}";
		    
            if(size < 1024L) {
                return String.Format("{0}B", size);
            }
		    
            if(size < 1048576L) {
                return String.Format(fmt+"KB", size/1024F);
            }
		
            if(size >= 1048576L && size < 1073741824L) {
			    return String.Format(fmt+"MB", size/1048576F);
            }
		
            return String.Format(fmt+"GB", size/1073741824F);
	    }

	    /// <summary>
	    /// Removes newlines, carriage returns and tabs, then cuts longer text to length characters
	    /// including the three dots, so length 8 turns "abcdefghij" into "abcde...". Text longer
	    /// than length needs length of at least 3, or Substring throws.
	    /// </summary>
	    public static string TrimStringWithEllipsis(string title, int length){
		    //remove: \n
		    string cleaned = title
				.Replace("\n", "")
				.Replace("\r", "")
				.Replace("\t", "");
		    if(cleaned.Length <= length) {
                return cleaned;
		    } else {
                return cleaned.Substring(0, length - 3) + "...";
            }
	    }
	}
}
