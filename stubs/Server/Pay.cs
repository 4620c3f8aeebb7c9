// Stands in for the payment service: SKUs (added by a test or the example), and each account's
// orders, from purchase to claim. Routes /Pay/*. An order becomes paid only through MarkPaid, a
// test's own call, since the store billing stand-in answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Payment.V1;
using Newtonsoft.Json;

namespace BraroNia.Stubs.Server
{
    public partial class ServicesServer
    {
        private class SkuRecord
        {
            public SKU Sku;
            public string Name;
            public int Price;
        }

        private class OrderRecord
        {
            public long AccountId;
            public Order Order;
        }

        private readonly Dictionary<Guid, SkuRecord> _skus = new Dictionary<Guid, SkuRecord>();
        private readonly Dictionary<long, OrderRecord> _orders = new Dictionary<long, OrderRecord>();
        private long _nextOrderId = 70000001;

        // ---- calls a test (or the example) makes ----

        /// <summary>
        /// Adds a SKU for sale. itemConfig is the JSON a purchase copies into the order's payload,
        /// e.g. {"productId":"coins_100","propId":"coins"}; price is in the smallest currency unit.
        /// </summary>
        public SKU AddSku(string name, int price, string itemConfig, SKUType type = SKUType.Consumable, Guid? id = null)
        {
            var sku = new SKU { Id = id ?? Guid.NewGuid(), Type = type, Item_config = itemConfig };
            lock (_gate) _skus[sku.Id] = new SkuRecord { Sku = sku, Name = name, Price = price };
            return Copy(sku);
        }

        /// <summary>Adds a SKU whose item config is {"productId": productId, "propId": propId}.</summary>
        public SKU AddSku(string productId, string propId, string name, int price, SKUType type = SKUType.Consumable) =>
            AddSku(name, price, JsonConvert.SerializeObject(new { productId, propId }), type);

        /// <summary>Marks an unpaid order paid, as the store's payment notice would.</summary>
        public Order MarkPaid(long orderId, string thirdPartyOrderId = null)
        {
            lock (_gate)
            {
                if (!_orders.TryGetValue(orderId, out var record)) throw new ArgumentException("no order " + orderId);
                var order = record.Order;
                if (order.Status != OrderStatus.New && order.Status != OrderStatus.Placed)
                    throw new InvalidOperationException("order " + orderId + " is " + order.Status);
                order.Status = OrderStatus.Paid;
                order.Third_party_order_id = thirdPartyOrderId ?? "GPA." + Guid.NewGuid().ToString("N").Substring(0, 20);
                return Copy(order);
            }
        }

        /// <summary>Every order, or those of one account.</summary>
        public IReadOnlyList<Order> Orders(long? accountId = null)
        {
            lock (_gate)
                return _orders.Values.Where(r => accountId == null || r.AccountId == accountId)
                    .OrderBy(r => r.Order.Id).Select(r => Copy(r.Order)).ToList();
        }

        public IReadOnlyList<SKU> Skus
        {
            get { lock (_gate) return _skus.Values.Select(r => Copy(r.Sku)).ToList(); }
        }

        // ---- /Pay (token needed) ----

        private ListSKUReply ListSku(SessionRecord session) =>
            new ListSKUReply { Skus = _skus.Values.Select(r => r.Sku).ToList() };

        private ListOrderReply ListOrder(SessionRecord session) =>
            new ListOrderReply { Orders = OrdersOf(session).Select(r => r.Order).ToList() };

        private ListOrderReply ListUnshippedOrders(SessionRecord session) =>
            new ListOrderReply { Orders = OrdersOf(session).Where(r => r.Order.Status == OrderStatus.Paid).Select(r => r.Order).ToList() };

        private PurchaseReply Purchase(SessionRecord session, PurchaseRequest args)
        {
            if (args.Qty <= 0)
                throw new Refusal((int)PayErrorCode.InvalidArguments, "quantity must be positive");
            if (!_skus.TryGetValue(args.Sku_id, out var sku))
                throw new Refusal((int)PayErrorCode.NotFound, "no SKU " + args.Sku_id);
            var order = new Order
            {
                Id = _nextOrderId++,
                Status = OrderStatus.New,
                Sku_name = sku.Name,
                Charged = checked(sku.Price * args.Qty),
                Payload = sku.Sku.Item_config,
                Extra = args.Extra,
            };
            _orders[order.Id] = new OrderRecord { AccountId = session.AccountId, Order = order };
            return new PurchaseReply { Order = order };
        }

        private QueryOrderReply QueryOrder(SessionRecord session, QueryOrderRequest args) =>
            new QueryOrderReply { Order = OrderOf(session, args.Order_id).Order };

        private ClaimReply Claim(SessionRecord session, ClaimRequest args)
        {
            var order = OrderOf(session, args.Order_id).Order;
            switch (order.Status)
            {
                case OrderStatus.Claimed:
                    throw new Refusal((int)PayErrorCode.OrderAlreadyClaimed, "order already claimed");
                case OrderStatus.Expired:
                    throw new Refusal((int)PayErrorCode.OrderClosed, "order closed");
                case OrderStatus.New:
                case OrderStatus.Placed:
                    throw new Refusal((int)PayErrorCode.OrderNotPaid, "order not paid yet");
            }

            order.Status = OrderStatus.Claimed;
            return new ClaimReply { Order = order };
        }

        private ListOrderReply ClaimUnshippedOrders(SessionRecord session)
        {
            var claimed = ListUnshippedOrders(session);
            foreach (var order in claimed.Orders) order.Status = OrderStatus.Claimed;
            return claimed;
        }

        private IEnumerable<OrderRecord> OrdersOf(SessionRecord session) =>
            _orders.Values.Where(r => r.AccountId == session.AccountId).OrderBy(r => r.Order.Id);

        private OrderRecord OrderOf(SessionRecord session, long orderId)
        {
            if (!_orders.TryGetValue(orderId, out var record) || record.AccountId != session.AccountId)
                throw new Refusal((int)PayErrorCode.NotFound, "no order " + orderId);
            return record;
        }

        private static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
    }
}
