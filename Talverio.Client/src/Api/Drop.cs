using System;
using Newtonsoft.Json;

namespace Talverio.Api
{
	/// <summary>
	/// Represents a particular drop.
	/// </summary>
	public partial class Drop
	{
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty ("createdAt")]
		public ulong CreatedAt { get; set; }

		[JsonProperty ("type")]
		public DropType Type { get; set; }

		[JsonProperty ("variant")]
		public string Variant { get; set; }

		[JsonProperty ("title")]
		public string Title { get; set; }

		[JsonProperty ("views")]
		public uint Views { get; set; }

		[JsonProperty ("content")]
		public string Content { get; set; }

		[JsonProperty ("size")]
		public uint Size { get; set; }

		[JsonProperty ("shortlink")]
		public string ShortLink { get; set; }

		[JsonProperty ("privacy")]
		public DropPrivacy Privacy { get; set; }

		[JsonProperty ("obscureCode")]
		public string ObscureCode { get; set; }

		[JsonProperty ("password")]
		public string Password { get; set; }

		/// <summary>
		/// Immutable timestamp in milliseconds when this file was created on client device.
		/// Available only for file-based drops.
		/// </summary>
		[JsonProperty ("fileCreatedAt")]
		public ulong FileCreatedAt { get; set; }

		[JsonProperty ("width")]
		public uint Width { get; set; }

		[JsonProperty ("height")]
		public uint Height { get; set; }

		[JsonProperty ("length")]
		public uint Length { get; set; }

		[JsonProperty ("previewThumb")]
		public string ThumbnailPreview { get; set; }

		[JsonProperty ("previewSmall")]
		public string SmallPreview { get; set; }

		[JsonProperty ("previewMedium")]
		public string MediumPreview { get; set; }

		/// <summary>
		/// Image, audio, video and file drops are remote drops; any other type returns false.
		/// Header decoding reads "x-talverio-filecreatedat" only for remote drops.
		/// </summary>
		public static bool IsRemoteDrop (DropType type)
		{
			switch (type) {
			case DropType.Image:
			case DropType.Audio:
			case DropType.Video:
			case DropType.File:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Image, audio and video count as media; File is remote but is not media.
		/// </summary>
		public bool IsMedia ()
		{
			switch (this.Type) {
			case DropType.Image:
			case DropType.Audio:
			case DropType.Video:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// A private drop's link has the password appended as one more path segment, e.g.
		/// "&lt;shortlink&gt;/&lt;password&gt;". Every other privacy returns the short link
		/// unchanged. A null password leaves a trailing slash.
		/// </summary>
		public string AccessibleUrl ()
		{
			if (this.Privacy == DropPrivacy.Private) {
				return this.ShortLink + "/" + this.Password;
			} else {
				return this.ShortLink;
			}
		}
	}
}
