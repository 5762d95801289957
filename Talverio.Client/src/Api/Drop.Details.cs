/*
 * Drop fields read from JSON. Opt-in serialization maps only members that carry JsonProperty, and
 * that attribute lets Json.NET use the internal setters. HasPassword and CreatedAtAsTicks are left
 * out of the mapping, and UpdatedAt is derived from the millisecond field.
 */
using System;
using Newtonsoft.Json;

namespace Talverio.Api
{
	[JsonObject(MemberSerialization.OptIn)]
	public partial class Drop
	{
		[JsonProperty("name")]
		public string Name { get; internal set; }
		[JsonProperty("status")]
		public bool Status { get; internal set; }
		[JsonProperty("notifyEmail")]
		public bool NotifyEmail { get; internal set; }
		[JsonProperty("amount")]
		public ulong Amount { get; internal set; }
		/// <summary>
		/// Milliseconds since the Unix epoch; not mapped to JSON, since "createdAt" is CreatedAt.
		/// </summary>
		public long CreatedAtAsTicks { get; internal set; }
		/// <summary>
		/// Milliseconds since the Unix epoch; UpdatedAt converts it.
		/// </summary>
		[JsonProperty("updatedAt")]
		public long UpdatedAtAsTicks { get; internal set; }
		[JsonProperty("creatorId")]
		public int CreatorId { get; internal set; }
		[JsonProperty("id")]
		public string Id { get; internal set; }
		[JsonProperty("totalViews")]
		public uint ViewCount { get; internal set; }
		[JsonProperty("totalUniqueViews")]
		public uint UniqueViewCount { get; internal set; }
		[JsonProperty("totalDownloads")]
		public uint DownloadCount { get; internal set; }
		[JsonProperty("thumbnail")]
		public string ThumbnailUrl { get; internal set; }
		[JsonProperty("directLink")]
		public string DirectUrl { get; internal set; }
		[JsonProperty("shortLink")]
		public string ShortUrl { get; internal set; }
		[JsonProperty("deleteType")]
		public DropDeleteType DeleteType { get; internal set; }
		public bool HasPassword { get; internal set; }
		
        /// <summary>
        /// Gives a UTC DateTime; a value of 1500 is 1.5 s past the epoch.
        /// </summary>
        public DateTime UpdatedAt {
            get {
                return DateTimeUtils.MillisecondsToDateTime(this.UpdatedAtAsTicks);
            }
        }
		
		public Drop(){
		}
	}
}
