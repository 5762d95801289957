/*
 * Turns Talverio server response headers into Account, Drop and CreateDropResult objects. Each
 * field is read through the SafeExtract methods, and every one of them goes through
 * SafeExtractString first. A missing or empty header throws CorruptDataException when it is
 * mandatory and yields a default otherwise. Text that cannot be parsed as a number, boolean or
 * enum name also becomes CorruptDataException. Drop decoding reads type-specific headers only for
 * the drop types that carry them, and titles arrive Base64-encoded and are decoded after all
 * headers are read.
 */
using System;
using System.Net;
using System.Text;

namespace Talverio.Api
{
	/// <summary>
	/// A class that converts HTTP headers to Talverio.Client types.
	/// </summary>
	public class HeadersDeserializer
	{

		/// <summary>
		/// Private, so callers outside the class use only the static methods.
		/// </summary>
		HeadersDeserializer ()
		{
		}

		/// <summary>
		/// Missing mandatory headers throw, while optional counters such as UsedSpace or DropCount
		/// become 0 when absent.
		/// </summary>
		public static Account DeserializeAccount (WebHeaderCollection headers)
		{
			return new Account () {

				Id          = SafeExtractString   (headers, "x-talverio-id",       mandatory: true),
				CreatedAt   = SafeExtractUInt64   (headers, "x-talverio-createdat", mandatory: true),

				AccountType = (AccountType) SafeExtractEnum (headers, "x-talverio-type", mandatory: true, enumType: typeof(AccountType), defaultValue: AccountType.Regular),

				SubscriptionEnd = SafeExtractUInt64 (headers, "x-talverio-subscriptionend", mandatory: false),
				ExtraSpace      = SafeExtractUInt64 (headers, "x-talverio-extraspace", mandatory: false),
				UsedSpace       = SafeExtractUInt64 (headers, "x-talverio-usedspace", mandatory: false),

				Email  = SafeExtractString (headers, "x-talverio-email",  mandatory: true),
				Domain = SafeExtractString (headers, "x-talverio-domain", mandatory: true),

				ActiveDrops = SafeExtractUInt64 (headers, "x-talverio-activedrops", mandatory: false),
				DropCount   = SafeExtractUInt64 (headers, "x-talverio-dropcount",   mandatory: false),

				MaxUploadSize = SafeExtractUInt64 (headers, "x-talverio-maxuploadsize", mandatory: true),
				TotalSpace    = SafeExtractUInt64 (headers, "x-talverio-totalspace",    mandatory: true)
			};
		}            

		/// <summary>
		/// Each mandatory header is checked in field order, so the first missing one stops decoding
		/// and names its key in the exception message.
		/// </summary>
		public static Drop DeserializeDrop (WebHeaderCollection headers)
		{
			var drop = new Drop ();

			drop.Code      = SafeExtractString (headers, "x-talverio-code", mandatory: true);
			// CreatedAt must be read before FileCreatedAt, which uses it as its fallback value.
			drop.CreatedAt = SafeExtractUInt64 (headers, "x-talverio-createdat", mandatory: true);
			drop.Type      = (DropType) SafeExtractEnum (headers, "x-talverio-type", mandatory: true, enumType: typeof(DropType), defaultValue: DropType.Link);
			drop.Variant   = SafeExtractString (headers, "x-talverio-variant", mandatory: false);
			drop.Title     = SafeExtractString (headers, "x-talverio-title", mandatory: true);
			drop.Size      = SafeExtractUInt32 (headers, "x-talverio-size", mandatory: true);
			drop.Views     = SafeExtractUInt32 (headers, "x-talverio-views", mandatory: false);

			drop.ShortLink   = SafeExtractString (headers, "x-talverio-shortlink", mandatory: true);
			drop.Privacy     = (DropPrivacy) SafeExtractEnum (headers, "x-talverio-privacy", mandatory: true, enumType: typeof(DropPrivacy), defaultValue: DropPrivacy.Public);
			drop.ObscureCode = SafeExtractString (headers, "x-talverio-obscurecode", mandatory: true);
			drop.Password    = SafeExtractString (headers, "x-talverio-password", mandatory: false);

			// A remote drop without "x-talverio-filecreatedat" gets its server CreatedAt value, so
			// FileCreatedAt is not left at 0.
			if (Drop.IsRemoteDrop (drop.Type))
				drop.FileCreatedAt = SafeExtractUInt64 (headers, "x-talverio-filecreatedat", mandatory: false, defaultValue: drop.CreatedAt);

			// Dimensions and preview links are read only for images and videos; for other types
			// they keep their property defaults.
			if (drop.Type == DropType.Image || drop.Type == DropType.Video) {
				drop.Width = SafeExtractUInt32 (headers, "x-talverio-width", mandatory: false);
				drop.Height = SafeExtractUInt32 (headers, "x-talverio-height", mandatory: false);

				drop.ThumbnailPreview = SafeExtractString (headers, "x-talverio-previewthumb", mandatory: false);
				drop.SmallPreview = SafeExtractString (headers, "x-talverio-previewsmall", mandatory: false);
				drop.MediumPreview = SafeExtractString (headers, "x-talverio-previewmedium", mandatory: false);
			}

			// Audio and video carry a duration header, so video reads both this block and the one
			// above.
			if (drop.Type == DropType.Audio || drop.Type == DropType.Video) {
				drop.Length = SafeExtractUInt32 (headers, "x-talverio-length", mandatory: false);
			}

			// Decoding happens last, after the mandatory title check has passed, so a missing
			// title throws CorruptDataException rather than failing inside the decoder.
			drop.Title = TextUtils.Base64Decode (drop.Title);

			return drop;
		}	

		/// <summary>
		/// Reads the same identity headers as a drop, plus the account's used and total space, and
		/// skips every type-specific header.
		/// </summary>
		public static CreateDropResult DeserializeDropUploadResult (WebHeaderCollection headers)
		{
			var result = new CreateDropResult ();

			result.Code      = SafeExtractString (headers, "x-talverio-code", mandatory: true);
			result.CreatedAt = SafeExtractUInt64 (headers, "x-talverio-createdat", mandatory: true);
			result.Type      = (DropType) SafeExtractEnum (headers, "x-talverio-type", mandatory: true, enumType: typeof(DropType), defaultValue: DropType.Link);
			result.Variant   = SafeExtractString (headers, "x-talverio-variant", mandatory: false);
			result.Title     = SafeExtractString (headers, "x-talverio-title", mandatory: true);
			result.Size      = SafeExtractUInt32 (headers, "x-talverio-size", mandatory: true);
			result.UsedSpace = SafeExtractUInt64 (headers, "x-talverio-usedspace", mandatory: true);

			result.ShortLink   = SafeExtractString (headers, "x-talverio-shortlink", mandatory: true);
			result.TotalSpace  = SafeExtractUInt64 (headers, "x-talverio-totalspace", mandatory: true);
			result.Privacy     = (DropPrivacy) SafeExtractEnum (headers, "x-talverio-privacy", mandatory: true, enumType: typeof(DropPrivacy), defaultValue: DropPrivacy.Public);
			result.ObscureCode = SafeExtractString (headers, "x-talverio-obscurecode", mandatory: true);
			result.Password    = SafeExtractString (headers, "x-talverio-password", mandatory: false);

			// The title is decoded here with Convert directly, so text that is not Base64 raises
			// FormatException from Convert instead of CorruptDataException.
			var decoded = Convert.FromBase64String (result.Title);
			result.Title = System.Text.Encoding.UTF8.GetString (decoded);

			return result;
		}

		#region Safe extracting methods
		/// <summary>
		/// Null (header absent) and empty are treated alike; the typed extractors pass a null
		/// default so that they can detect absence and apply their own default instead.
		/// </summary>
		public static string SafeExtractString (WebHeaderCollection headers, string key, bool mandatory, string defaultValue = null)
		{
			var value = headers [key];
			if (String.IsNullOrEmpty (value)) {
				if (mandatory)
					throw new CorruptDataException ("Missing mandatory header in response: " + key);
				return defaultValue;
			}
			return value;
		}

		/// <summary>
		/// For example, "42" yields 42, a missing optional header yields defaultValue, and "abc"
		/// throws CorruptDataException.
		/// </summary>
		public static UInt64 SafeExtractUInt64 (WebHeaderCollection headers, string key, bool mandatory, UInt64 defaultValue = 0)
		{
			var value = SafeExtractString (headers, key, mandatory: mandatory, defaultValue: null);
			if (String.IsNullOrEmpty (value))
				return defaultValue;

			try {
				return UInt64.Parse (value);
			} catch (FormatException) {
				throw new CorruptDataException ("Header " + key + " is not in expected format (UInt64)");
			}
		}

		public static UInt32 SafeExtractUInt32 (WebHeaderCollection headers, string key, bool mandatory, UInt32 defaultValue = 0)
		{
			var value = SafeExtractString (headers, key, mandatory: mandatory, defaultValue: null);
			if (String.IsNullOrEmpty (value))
				return defaultValue;

			try {
				return UInt32.Parse (value);
			} catch (FormatException) {
				throw new CorruptDataException ("Header " + key + " is not in expected format (UInt32)");
			}
		}

		/// <summary>
		/// Boolean.Parse accepts "true" or "false" in any letter case, so a value such as "1"
		/// throws CorruptDataException.
		/// </summary>
		public static bool SafeExtractBoolean (WebHeaderCollection headers, string key, bool mandatory, bool defaultValue = false)
		{
			var value = SafeExtractString (headers, key, mandatory: mandatory, defaultValue: null);
			if (String.IsNullOrEmpty (value))
				return defaultValue;

			try {
				return Boolean.Parse (value);
			} catch (FormatException) {
				throw new CorruptDataException ("Header " + key + " is not in expected format (Boolean)");
			}
		}

		/// <summary>
		/// The caller casts the returned Enum to the concrete type, so defaultValue must be a
		/// member of enumType.
		/// </summary>
		public static Enum SafeExtractEnum (WebHeaderCollection headers, string key, bool mandatory, Type enumType, Enum defaultValue)
		{
			var value = SafeExtractString (headers, key, mandatory: mandatory, defaultValue: null);
			if (String.IsNullOrEmpty (value))
				return defaultValue;

			try {
				// Parsing ignores case, so a header value of "image" maps to DropType.Image; any
				// parse failure is wrapped in CorruptDataException, and the message includes the
				// rejected value.
				return (Enum) Enum.Parse (enumType, value, true);
			} catch (Exception) {
				throw new CorruptDataException ("Header " + key + " is not within acceptable values for " + enumType + " (" + value + ")");
			}
		}
		#endregion
	}
}
