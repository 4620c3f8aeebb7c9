/*
 * Declares plain data classes that Newtonsoft.Json maps to and from JSON objects, each property
 * bound to a fixed JSON key through JsonProperty. Most properties are marked Required.Always, so
 * reading JSON that lacks such a key, or holds null for it, throws instead of leaving a default,
 * and writing a null there throws too. ErrorResponse is looser: its text and detail fields may be
 * absent or null, and nulls are left out when it is written. Every class and property carries
 * Preserve so Unity's code stripping keeps members that are only reached by reflection during
 * serialization.
 */
using System.Collections.Generic;

namespace BraroNia.Services.IdentityService
{
    using Newtonsoft = global::Newtonsoft.Json;

    /// <summary>
    /// Error body shape; only the numeric code is checked on read.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class ErrorResponse
    {
        /// <summary>
        /// DisallowNull lets the key be missing, leaving Error at 0, but a JSON null here throws on
        /// read; as an int it is never null, so it is always written.
        /// </summary>
        [Newtonsoft.JsonProperty("error", Required = Newtonsoft.Required.DisallowNull, NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public int Error { get; set; }
    
        /// <summary>
        /// Msg may be missing or null; with NullValueHandling.Ignore a null Msg is left out of
        /// written JSON instead of being emitted as null.
        /// </summary>
        [Newtonsoft.JsonProperty("msg", Required = Newtonsoft.Required.Default, NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Msg { get; set; }
    
        /// <summary>
        /// Maps a JSON object of string values; a null dictionary is dropped on write just as Msg
        /// is.
        /// </summary>
        [Newtonsoft.JsonProperty("errordetails", Required = Newtonsoft.Required.Default, NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public System.Collections.Generic.Dictionary<string, string> Errordetails { get; set; }
    }

    /// <summary>
    /// Both keys are mandatory, so a null UserId or GameName makes serialization throw instead of
    /// sending a null field.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class HeartbeatArgs 
    {
        [Newtonsoft.JsonProperty("userId", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserId { get; set; }
    
        [Newtonsoft.JsonProperty("gameName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string GameName { get; set; }
    }

    /// <summary>
    /// Property names keep the spelling of their JSON keys; all three strings must be non-null to
    /// serialize.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentityCopyArgs 
    {
        [Newtonsoft.JsonProperty("aid_from_str", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string Aid_from_str { get; set; }
    
        [Newtonsoft.JsonProperty("aid_to_str", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string Aid_to_str { get; set; }
    
        [Newtonsoft.JsonProperty("gameName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string GameName { get; set; }
    }

    /// <summary>
    /// Same three keys as IdentitySetResult, with IdentityGetBirthdayResult adding isPending; a
    /// response missing any of them fails to deserialize.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentityCopyResult 
    {
        /// <summary>
        /// Read as a 32-bit int, so the JSON number must fit the int range or reading fails.
        /// </summary>
        [Newtonsoft.JsonProperty("birthdayMs", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int BirthdayMs { get; set; }
    
        [Newtonsoft.JsonProperty("userChange", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int UserChange { get; set; }
    
        [Newtonsoft.JsonProperty("userName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserName { get; set; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentityGetBirthdayResult 
    {
        [Newtonsoft.JsonProperty("birthdayMs", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int BirthdayMs { get; set; }
    
        [Newtonsoft.JsonProperty("userChange", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int UserChange { get; set; }
    
        [Newtonsoft.JsonProperty("userName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserName { get; set; }
    
        /// <summary>
        /// Required.Always on a bool means the key must be present; a missing isPending throws
        /// rather than defaulting to false.
        /// </summary>
        [Newtonsoft.JsonProperty("isPending", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public bool IsPending { get; set; }
    }

    /// <summary>
    /// All three keys are required; Value3 is read as a float, Value1 and Value2 as ints.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentityOnlineGetResult 
    {
        [Newtonsoft.JsonProperty("value1", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int Value1 { get; set; }
    
        [Newtonsoft.JsonProperty("value2", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int Value2 { get; set; }
    
        [Newtonsoft.JsonProperty("value3", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public float Value3 { get; set; }
    }

    /// <summary>
    /// Every field is required; the int and float fields are always written, so only a null
    /// DeviceId or GameName can make serialization throw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentityOnlineSetArgs 
    {
        [Newtonsoft.JsonProperty("deviceId", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string DeviceId { get; set; }

        [Newtonsoft.JsonProperty("lastPlayDay", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int LastPlayDay { get; set; }
    
        [Newtonsoft.JsonProperty("playTime", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int PlayTime { get; set; }
    
        [Newtonsoft.JsonProperty("gameName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string GameName { get; set; }
      
        [Newtonsoft.JsonProperty("purchase", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public float Purchase { get; set; }
    }

    /// <summary>
    /// Holds two separate string identifiers, Id and UserId, beside Name, the Force flag, the game
    /// name and the device ID; all six keys must be present.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentitySetArgs 
    {
        [Newtonsoft.JsonProperty("id", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string Id { get; set; }
    
        [Newtonsoft.JsonProperty("name", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string Name { get; set; }
    
        [Newtonsoft.JsonProperty("userId", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserId { get; set; }
    
        /// <summary>
        /// Force is always written, as true or false, because a bool is never null.
        /// </summary>
        [Newtonsoft.JsonProperty("force", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public bool Force { get; set; }
    
        [Newtonsoft.JsonProperty("gameName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string GameName { get; set; }

        [Newtonsoft.JsonProperty("deviceId", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string DeviceId { get; set; }

    }

    /// <summary>
    /// Matches IdentityCopyResult key for key, so the same JSON body deserializes into either
    /// class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [global::UnityEngine.Scripting.Preserve]
    public class IdentitySetResult 
    {
        [Newtonsoft.JsonProperty("birthdayMs", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int BirthdayMs { get; set; }
    
        [Newtonsoft.JsonProperty("userChange", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public int UserChange { get; set; }
    
        [Newtonsoft.JsonProperty("userName", Required = Newtonsoft.Required.Always)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserName { get; set; }
       
    }
}
