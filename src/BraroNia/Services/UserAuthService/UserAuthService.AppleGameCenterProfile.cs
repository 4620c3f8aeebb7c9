/*
 * Holds two Game Center player identifiers for JSON, with Preserve keeping the type and fields
 * from Unity code stripping.
 */
using UnityEngine.Scripting;
using Newtonsoft.Json;

namespace BraroNia.Services.UserAuthService
{
    [Preserve]
    public struct AppleGameCenterProfile
    {
        [Newtonsoft.Json.JsonProperty("playerId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Preserve]
        public string PlayerId;
    
        /// <summary>
        /// The JSON key is teamPlayId, not the field name; a null field is skipped on write, and a
        /// present null is rejected on read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("teamPlayId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Preserve]
        public string TeamPlayerId;
    }
}
