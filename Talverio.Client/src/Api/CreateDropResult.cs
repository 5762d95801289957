/*
 * Holds the server's JSON reply for a newly created drop, and AccessibleUrl turns that reply into
 * the link to share.
 */
using System;
using Newtonsoft.Json;

namespace Talverio.Api
{
    public class CreateDropResult
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public ulong CreatedAt { get; set; }

        [JsonProperty(PropertyName = "type")]
        public DropType Type { get; set; }

        [JsonProperty(PropertyName = "variant")]
        public string Variant { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Size is a uint (0 to 4294967295), while the space totals are ulong.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public uint Size { get; set; }

        [JsonProperty(PropertyName = "privacy")]
        public DropPrivacy Privacy { get; set; }

        [JsonProperty(PropertyName = "obscureCode")]
        public string ObscureCode { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "usedSpace")]
        public ulong UsedSpace { get; set; }

        [JsonProperty(PropertyName = "shortlink")]
        public string ShortLink { get; set; }

        [JsonProperty(PropertyName = "totalSpace")]
        public ulong TotalSpace { get; set; }

        /// <summary>
        /// For Private drops, "/" plus Password is appended to ShortLink: ShortLink "s/ab" with
        /// Password "k9" gives "s/ab/k9", and a null Password gives "s/ab/" because string
        /// concatenation treats null as empty. Any other privacy value returns ShortLink unchanged.
        /// </summary>
        public string AccessibleUrl()
        {
            return (Privacy == DropPrivacy.Private) ? 
                ShortLink + "/" + Password : ShortLink;
        }
    }
}
