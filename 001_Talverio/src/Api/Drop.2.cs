using System;
using Newtonsoft.Json;

namespace Talverio.Api
{
	/// <summary>
	/// OptIn means only members marked JsonProperty are mapped. The internal setters are filled
	/// through those attributes and are read-only to outside callers.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Drop
	{
		[JsonProperty("code")]
		public string Code { get; internal set; }
		[JsonProperty("name")]
		public string Name { get; internal set; }
		[JsonProperty("status")]
		public bool Status { get; internal set; }
		[JsonProperty("notifyEmail")]
		public bool NotifyEmail { get; internal set; }
		[JsonProperty("type")]
		public DropType Type { get; internal set; }
		[JsonProperty("amount")]
		public ulong Amount { get; internal set; }
		[JsonProperty("plainTitle")]
		public string Title { get; internal set; }
		/// <summary>
		/// Holds milliseconds since the Unix epoch, as CreatedAt converts it.
		/// </summary>
		[JsonProperty("createdAt")]
		public long CreatedAtAsTicks { get; internal set; }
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
		[JsonProperty("privacy")]
		public DropPrivacy Privacy { get; internal set; }
		[JsonProperty("password")]
		public bool HasPassword { get; internal set; }
		
		[JsonProperty("content")]
		public string Content { get; internal set; }
		
        /// <summary>
        /// Returned as a UTC DateTime and not converted to local time.
        /// </summary>
        public DateTime CreatedAt {
            get {
                return DateTimeUtils.MillisecondsToDateTime(this.CreatedAtAsTicks);
            }
        }
        
        public DateTime UpdatedAt {
            get {
                return DateTimeUtils.MillisecondsToDateTime(this.UpdatedAtAsTicks);
            }
        }
		
		/// <summary>
		/// Parameterless constructor used when the deserializer creates instances.
		/// </summary>
		public Drop(){
		}
	}
}
