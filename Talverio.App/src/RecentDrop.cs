/*
 * Holds one recent drop and its one-line stored form: code, url, type name, Base64 title and view
 * count, joined by the splitter character. ToString writes that line and UnmarshalFromString reads
 * it back. A line that doesn't split into exactly five parts, or doesn't parse, is rejected.
 * Base64 keeps a splitter inside a title out of the line, but code and url are stored as they are.
 */
using System;
using System.Text;

using Talverio.Api;

namespace Talverio.App
{
    public class RecentDrop
    {
        public RecentDrop() { }
        
        public RecentDrop(string code, string url, DropType type, string title, ulong views) {
            Code = code;
            Url = url;
            Type = type;
            Title = title;
            Views = views;
        }

        /// <summary>
        /// Separates the five fields. RecentDropCacheHelper also uses it to match a stored line by
        /// its code prefix.
        /// </summary>
        public static readonly char Splitter = '|';
        /// <summary>
        /// Width that ChopString cuts text down to.
        /// </summary>
        public static readonly ushort MaxLength = 40;

        public String Code { get; set; }
        public String Url { get; set; }
        public DropType Type { get; set; }
        public String Title { get; set; }
        public UInt64 Views { get; set; }

        public static RecentDrop CreateFromDrop(Drop drop) {
            return new RecentDrop(drop.Code, drop.AccessibleUrl(), drop.Type, drop.Title, (ulong)drop.Views);
        }

        /// <summary>
        /// A new upload has no views yet, so views start at 0.
        /// </summary>
        public static RecentDrop CreateFromUpload(CreateDropResult result) {
            return new RecentDrop(result.Code, result.AccessibleUrl(), result.Type, result.Title, 0);
        }

        /// <summary>
        /// Returns null instead of throwing when the field count is wrong or any field fails to
        /// parse, for example an unknown type name, bad Base64 or a non-numeric view count.
        /// </summary>
        public static RecentDrop UnmarshalFromString(string s) {
            String[] components = s.Split(Splitter);
            if(components.Length != 5) {
                return null;
            }
            try {
                return new RecentDrop()
                {
                    Code = components[0],
                    Url = components[1],
                    Type = StringToDropType(components[2]),
                    Title = TextUtils.Base64Decode(components[3]),
                    Views = Convert.ToUInt64(components[4])
                };
            } catch(Exception) {
                Logger.Debug("Failed to parse recent drop string: " + s);
                return null;
            }
        }

        /// <summary>
        /// Matches type names without regard to case, so both "image" and "Image" parse. An unknown
        /// name throws.
        /// </summary>
        public static DropType StringToDropType(String s) {
            return (DropType)Enum.Parse(typeof(DropType), s, true);
        }

        /// <summary>
        /// The length is measured after removing newlines, carriage returns and tabs. Text that
        /// fits is returned unchanged, control characters included. Longer text keeps its first 37
        /// stripped characters plus "...", so a 50-character text becomes exactly 40.
        /// </summary>
        public static String ChopString(String s) {
            String stripped = s.Replace("\n", "").Replace("\r", "").Replace("\t", "");
            if(stripped.Length <= MaxLength) {
                return s;
            }
            return stripped.Substring(0, MaxLength - 3) + "...";
        }

        /// <summary>
        /// Writes the fields in the order UnmarshalFromString reads them back. The views are
        /// written as decimal text so that Convert.ToUInt64 can parse them.
        /// </summary>
        public override String ToString()
        {
            return new StringBuilder()
                .Append(Code.ToString())
                .Append(Splitter)
                .Append(Url)
                .Append(Splitter)
                .Append(Type.ToString())
                .Append(Splitter)
                .Append(TextUtils.Base64Encode(Title))
                .Append(Splitter)
                .Append(Views.ToString())
                .ToString();
        }
    }
}
