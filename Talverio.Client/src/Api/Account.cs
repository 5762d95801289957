/*
 * Holds the account record that the service returns as JSON. Newtonsoft.Json fills each property
 * from the key named in its JsonProperty attribute, and the class has no logic of its own.
 */
using Newtonsoft.Json;

namespace Talverio.Api
{
    public class Account
    {
        /// <summary>
        /// Binding goes by the PropertyName strings, not the C# names. Renaming a property keeps it
        /// bound, but changing a PropertyName stops it from matching the payload.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public ulong CreatedAt { get; set; }

        /// <summary>
        /// The JSON key "type" binds to the AccountType property, not to a property called Type.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public AccountType AccountType { get; set; }

        [JsonProperty(PropertyName = "subscriptionEnd")]
        public ulong SubscriptionEnd { get; set; }

        [JsonProperty(PropertyName = "maxUploadSize")]
        public ulong MaxUploadSize { get; set; }

        [JsonProperty(PropertyName = "totalSpace")]
        public ulong TotalSpace { get; set; }

        [JsonProperty(PropertyName = "extraSpace")]
        public ulong ExtraSpace { get; set; }

        /// <summary>
        /// The space counters are ulong, so a negative number in the JSON cannot be held here and
        /// makes deserialization fail.
        /// </summary>
        [JsonProperty(PropertyName = "usedSpace")]
        public ulong UsedSpace { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "activeDrops")]
        public ulong ActiveDrops { get; set; }

        [JsonProperty(PropertyName = "dropCount")]
        public ulong DropCount { get; set; }

        [JsonProperty(PropertyName = "useDomain")]
        public bool UseDomain { get; set; }

        [JsonProperty(PropertyName = "referrals")]
        public ulong Referrals { get; set; }

        [JsonProperty(PropertyName = "verified")]
        public bool Verified { get; set; }

        /// <summary>
        /// CreateDropResult.AccessibleUrl tests this same DropPrivacy enum.
        /// </summary>
        [JsonProperty(PropertyName = "dropPrivacy")]
        public DropPrivacy DropPrivacy { get; set; }

        [JsonProperty(PropertyName = "useHttpsDomain")]
        public bool UseHttpsDomain { get; set; }

        [JsonProperty(PropertyName = "useRootRedirect")]
        public bool UseRootRedirect { get; set; }

        [JsonProperty(PropertyName = "teamAdmin")]
        public bool TeamAdmin { get; set; }

        [JsonProperty(PropertyName = "team")]
        public string Team { get; set; }

        [JsonProperty(PropertyName = "subdomain")]
        public string Subdomain { get; set; }
        
    }
}
