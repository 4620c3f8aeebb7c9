/*
 * Holds the payment calls' request and reply bodies, which Newtonsoft.Json writes and reads under
 * the key in each JsonProperty, so the wire name is that string and not the C# name. PayClient
 * sends a request object as the POST body and reads the matching reply back. A string marked
 * NullValueHandling.Ignore drops out of the JSON when null; ids, numbers and enums have no such
 * mark and are written even at their default. Preserve keeps Unity's code stripping from removing
 * members that the JSON reader reaches only by reflection.
 */
using System;
using System.Collections.Generic;

namespace BraroNia.Payment.V1
{
    using Newtonsoft = global::Newtonsoft.Json;

    /// <summary>
    /// The explicit numbers fix what each kind stands for on the wire, so reordering or inserting
    /// members leaves 0, 1 and 2 meaning the same.
    /// </summary>
    public enum SKUType : int
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    /// <summary>
    /// An item for sale. Item_config is JSON naming the store product (GenericItemConfig:
    /// productId, propId); a purchase copies it into the order's Payload.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class SKU
    {
        /// <summary>
        /// The value PurchaseRequest.Sku_id takes to name what is bought.
        /// </summary>
        [Newtonsoft.JsonProperty("id")]
        [global::UnityEngine.Scripting.Preserve]
        public Guid Id { get; set; }

        [Newtonsoft.JsonProperty("type")]
        [global::UnityEngine.Scripting.Preserve]
        public SKUType Type { get; set; }

        /// <summary>
        /// Kept as a raw JSON string and not parsed here; a SKU without it has null.
        /// </summary>
        [Newtonsoft.JsonProperty("item_config", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Item_config { get; set; }
    }

    /// <summary>
    /// New and Placed: not paid yet; Paid: paid, not claimed; Claimed: shipped to the player.
    /// </summary>
    public enum OrderStatus : int
    {
        /// <summary>
        /// As with SKUType, the numbers are fixed so a status read from the service keeps its
        /// meaning if members move.
        /// </summary>
        New = 0,
        Placed = 1,
        Paid = 2,
        Claimed = 3,
        Expired = 4,
    }

    /// <summary>
    /// Two orders are equal when every field is, so a cached list can drop exact repeats.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class Order : IEquatable<Order>
    {
        /// <summary>
        /// A long, the same type QueryOrderRequest.Order_id and ClaimRequest.Order_id take to name
        /// this order.
        /// </summary>
        [Newtonsoft.JsonProperty("id")]
        [global::UnityEngine.Scripting.Preserve]
        public long Id { get; set; }

        [Newtonsoft.JsonProperty("status")]
        [global::UnityEngine.Scripting.Preserve]
        public OrderStatus Status { get; set; }

        [Newtonsoft.JsonProperty("sku_name", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Sku_name { get; set; }

        /// <summary>
        /// The amount charged, in the smallest currency unit.
        /// </summary>
        [Newtonsoft.JsonProperty("charged")]
        [global::UnityEngine.Scripting.Preserve]
        public int Charged { get; set; }

        [Newtonsoft.JsonProperty("payload", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Payload { get; set; }

        [Newtonsoft.JsonProperty("extra", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Extra { get; set; }

        [Newtonsoft.JsonProperty("third_party_order_id", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Third_party_order_id { get; set; }

        public bool Equals(Order other)
        {
            // The 'is object' test makes a null other yield false instead of throwing; strings
            // compare by value, so two orders equal in Id but with Status Paid and Claimed differ
            // and a cached list keeps both.
            return other is object && Id == other.Id && Status == other.Status && Sku_name == other.Sku_name
                   && Charged == other.Charged && Payload == other.Payload && Extra == other.Extra
                   && Third_party_order_id == other.Third_party_order_id;
        }

        /// <summary>
        /// 'as Order' gives null for any other type, which Equals(Order) turns into false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as Order);

        /// <summary>
        /// Combines the same seven fields Equals compares, so equal orders hash alike; a field
        /// added to one must be added to the other. HashCode's seed changes per process, so these
        /// values must not be stored.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Id, Status, Sku_name, Charged, Payload, Extra, Third_party_order_id);

        /// <summary>
        /// Shows only Id, Status and Sku_name, so two unequal orders can print the same.
        /// </summary>
        public override string ToString() => $"Order {Id} {Status} {Sku_name}";
    }

    /// <summary>
    /// No fields, so it is sent as an empty JSON object.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class ListSKURequest
    {
    }

    [global::UnityEngine.Scripting.Preserve]
    public class ListSKUReply
    {
        /// <summary>
        /// Starts as an empty list, so a reply whose body omits skus still yields a list to loop
        /// over.
        /// </summary>
        [Newtonsoft.JsonProperty("skus")]
        [global::UnityEngine.Scripting.Preserve]
        public List<SKU> Skus { get; set; } = new List<SKU>();
    }

    [global::UnityEngine.Scripting.Preserve]
    public class ListOrderRequest
    {
    }

    /// <summary>
    /// The reply of ListOrder, ListUnshippedOrders and ClaimUnshippedOrders.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class ListOrderReply
    {
        /// <summary>
        /// As with Skus, an omitted orders key leaves an empty list rather than null.
        /// </summary>
        [Newtonsoft.JsonProperty("orders")]
        [global::UnityEngine.Scripting.Preserve]
        public List<Order> Orders { get; set; } = new List<Order>();
    }

    [global::UnityEngine.Scripting.Preserve]
    public class PurchaseRequest
    {
        [Newtonsoft.JsonProperty("sku_id")]
        [global::UnityEngine.Scripting.Preserve]
        public Guid Sku_id { get; set; }

        /// <summary>
        /// No check here: 0 or a negative count is sent as given and left to the service to refuse.
        /// </summary>
        [Newtonsoft.JsonProperty("qty")]
        [global::UnityEngine.Scripting.Preserve]
        public int Qty { get; set; }

        [Newtonsoft.JsonProperty("extra", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Extra { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class PurchaseReply
    {
        [Newtonsoft.JsonProperty("order")]
        [global::UnityEngine.Scripting.Preserve]
        public Order Order { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class QueryOrderRequest
    {
        [Newtonsoft.JsonProperty("order_id")]
        [global::UnityEngine.Scripting.Preserve]
        public long Order_id { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class QueryOrderReply
    {
        [Newtonsoft.JsonProperty("order")]
        [global::UnityEngine.Scripting.Preserve]
        public Order Order { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class ClaimRequest
    {
        [Newtonsoft.JsonProperty("order_id")]
        [global::UnityEngine.Scripting.Preserve]
        public long Order_id { get; set; }

        [Newtonsoft.JsonProperty("claim_extra", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Claim_extra { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class ClaimReply
    {
        [Newtonsoft.JsonProperty("order")]
        [global::UnityEngine.Scripting.Preserve]
        public Order Order { get; set; }
    }
}
