/*
 * Describes user layout overrides per formular: page margins in its properties, and per-item
 * margin and page-break settings, keyed by FormularKey and FormularItemName. Newtonsoft serializes
 * only the JsonProperty members.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json;

namespace PriraRen.Server.ContentModel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UserLayoutFormular
    {
        [JsonProperty]
        public string FormularKey { get; set; }
        [JsonProperty]
        public UserLayoutFormularProperties Properties { get; set; }
        [JsonProperty]
        public List<UserLayoutFormularItem> Items { get; set; } = [];
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UserLayoutFormularProperties
    {
        /// <summary>
        /// Each margin is nullable, so a layout can leave it unset rather than store zero.
        /// </summary>
        [JsonProperty]
        public float? PageMarginTopM { get; set; }
        [JsonProperty]
        public float? PageMarginBottomM { get; set; }
        [JsonProperty]
        public float? FollowingPageMarginTopM { get; set; }
        [JsonProperty]
        public float? FollowingPageMarginBottomM { get; set; }
        [JsonProperty]
        public float? PageHeaderMarginM { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UserLayoutFormularItem
    {
        [JsonProperty]
        public string FormularItemName { get; set; }

        [JsonProperty]
        public float? MarginBottomM { get; set; }

        [JsonProperty]
        public bool? ManualPageBreak { get; set; }
        [JsonProperty]
        public bool? BottomAligned { get; set; }
    }
}
