/*
 * Keeps claimed orders in a cached list under the "Orders" tag, hands each claimed order's JSON
 * payload, deserialized as T, to a caller-supplied transaction, and drops the order from the cache
 * when that transaction calls its completion action. Orders in any other status are only logged.
 * The cache comes from AccountStateManager.Instance, captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Payment.V1;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Features;
using Timing = BraroNia.Services.Accounts.MEC.Timing;

namespace Features
{
    public class Prop
    {
        private AccountStateManager StateManager;
        private const string CacheTag = "Orders";

        public Prop()
        {
            StateManager = AccountStateManager.Instance;
        }

        /// <summary>
        /// Adds the order to the cached list, replacing an entry with the same Id, so an order whose
        /// fields changed, such as its status, appears once.
        /// </summary>
        private Order UpsertOrderInCache(Order order)
        {
            Debug.Log("UpsertOrderInCache: " + order.Id);

            var orders = StateManager.Cache.GetObject<List<Order>>(CacheTag);
            if (orders == null) orders = new List<Order>();

            Debug.Log("UpsertOrderInCache.GetOriginOrders: " + order.Id);

            // Dropping every entry with this Id and appending the new one leaves exactly one copy,
            // at the end; e.g. [A, B] upserting B' gives [A, B'].
            var newOrders = orders.Where(o => o.Id != order.Id).Concat(new[] { order }).ToList();

            StateManager.Cache.SaveObject(CacheTag, newOrders);

            Debug.Log("UpsertOrderInCache.SaveObject: " + order.Id);

            return order;
        }

        public void Receive<T>(Order order, Action<T, Action> transaction) where T : GenericItemConfig
        {
            if (order.Status != OrderStatus.Claimed)
            {
                Debug.Log("Receive: " + order.Id + " " + order.Status);
                return;
            }

            UpsertOrderInCache(order);

            var config = JsonConvert.DeserializeObject<T>(order.Payload);

            transaction(config, () =>
            {
                // Re-reading keeps orders saved after the upsert; a missing list becomes empty so
                // the save still runs.
                var orders = StateManager.Cache.GetObject<List<Order>>(CacheTag) ?? new List<Order>();

                var remainingOrders = orders.Where(o => o.Id != order.Id).ToList();

                StateManager.Cache.SaveObject(CacheTag, remainingOrders);
            });
        }
    }
}
