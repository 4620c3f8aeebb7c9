/*
 * Holds a product id and a prop id, which Newtonsoft.Json binds to the JSON keys productId and
 * propId.
 */
using Newtonsoft.Json;

namespace BraroNia.Services.Accounts.Features
{
    public class GenericItemConfig
    {
        [JsonProperty("productId")]
        public string ProductId { get; set; }
        
        [JsonProperty("propId")]
        public string PropId { get; set; }
    }
}
