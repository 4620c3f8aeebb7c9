/*
 * Exercises the game's Payment client against TestHost.Server and the pay agent at
 * AgentHub.Instance.Pay. Most tests sign a new account in through SignedIn, add SKUs with NewSku,
 * and move orders through the states the server reports: New, paid through MarkPaid, then Claimed.
 * They check the Payment results, the server's order list, the "Orders" cache entry and the calls
 * the agent records. UnpaidOrder depends on the agent's default outcome refusing the purchase,
 * which leaves an order in New. Several tests call TestHost.Bootstrap again at the end and check
 * that a Payment built before it answers UnknownError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Payment.V1;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using CoreKit.Agent;
using Features;
using Newtonsoft.Json;
using UniRx;
using Xunit;

namespace Accounts.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Evaluated on each access, not stored. Tests both configure this agent
        /// (SetNextPayOutcome, PrePayOption, AddHistoryOrder) and read the calls it records.
        /// </summary>
        private static BasePayAgent Store => AgentHub.Instance.Pay;

        /// <summary>Bootstrap, sign in a new account, then the game's Payment.</summary>
        private static async Task<Payment> SignedIn(bool disableLoadingScreen = false)
        {
            TestHost.Bootstrap();
            // A fresh account each time, with the password every test here uses. The returned
            // message becomes the assertion text if the login fails.
            var (ok, message) = await AccountSdkController.EmailOrPhoneLogin(TestHost.NewAccount(), "Passw0rd1");
            Assert.True(ok, message);
            // Built only after the login has succeeded, on the HttpClient of the same core client
            // the state manager uses. disableLoadingScreen is passed through unchanged.
            return new Payment(AccountStateManager.Instance.Core.Client.Client.AsHttpClient(), disableLoadingScreen);
        }

        /// <summary>
        /// The 40 second Timeout makes a Payment observable that never emits fail the awaited task
        /// instead of hanging the test.
        /// </summary>
        private static Task<T> Get<T>(IObservable<T> source) => source.Timeout(TimeSpan.FromSeconds(40)).ToTask();

        private static SKU NewSku(out string productId, SKUType type = SKUType.Consumable)
        {
            // "p" plus the first 8 hex digits of a new GUID, for example "p3f2a9c1b", so each SKU
            // on the shared server has a distinct product id.
            productId = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Prop "gems", name "Gems", unit price 100. The purchase test later expects 200
            // charged for a quantity of 2.
            return TestHost.Server.AddSku(productId, "gems", "Gems", 100, type);
        }

        /// <summary>A purchase the default store refuses: an unpaid order on the service.</summary>
        private static async Task<Order> UnpaidOrder(Payment payment)
        {
            // Buys one unit of a fresh SKU. With no outcome set on the agent, the purchase fails
            // natively, but the service has already created the order.
            var result = await Get(payment.Purchase(NewSku(out _).Id, 1));
            Assert.Equal(PurchaseErrorKind.NativePayFailure, result.Error.Error);
            // Takes the server's newest order, so no other order may be created between the
            // purchase and this read.
            return TestHost.Server.Orders().Last();
        }

        /// <summary>
        /// A missing cache entry becomes an empty list, so Contains and DoesNotContain work either
        /// way.
        /// </summary>
        private static List<Order> Cached() =>
            AccountStateManager.Instance.Cache.GetObject<List<Order>>("Orders") ?? new List<Order>();

        [Fact]
        public async Task EachLoginResultRequestsTheStoreProducts()
        {
            TestHost.Bootstrap();
            // The instance is discarded. The test relies on construction alone to make later login
            // results trigger a product request.
            new Payment(AccountStateManager.Instance.Core.Client.Client.AsHttpClient());
            NewSku(out var gems);
            NewSku(out var pass, SKUType.Subscription);
            NewSku(out var skin, SKUType.NonConsumable);
            TestHost.Server.AddSku("Broken", 1, "not json");
            TestHost.Server.AddSku("NoProduct", 1, "{\"propId\":\"x\"}");
            // Counted under a lock on the list itself, the same lock the other reads of the
            // recorded calls take.
            int Calls() { lock (Store.RequestProductInfoCalls) return Store.RequestProductInfoCalls.Count; }

            var before = Calls();
            var account = TestHost.NewAccount();
            // A wrong password fails the login. After 500 ms the count must not have moved, so a
            // failed login requests no products.
            Assert.False((await AccountSdkController.EmailOrPhoneLogin(account, "Wrong0pass")).Item1);
            await Task.Delay(500);
            Assert.Equal(before, Calls());

            Assert.True((await AccountSdkController.EmailOrPhoneLogin(account, "Passw0rd1")).Item1);
            // The request follows a successful login asynchronously, so the count is polled.
            Assert.True(TestHost.WaitUntil(() => Calls() > before));
            BasePayAgent.ProductRequestInfo[] products;
            lock (Store.RequestProductInfoCalls) products = Store.RequestProductInfoCalls.Last();
            // Each SKU type maps to its consume type: Consumable to ConsumableProduct,
            // Subscription to SubscriptionProduct, NonConsumable to NotConsumableProduct.
            Assert.Equal(BasePayAgent.ConsumeType.ConsumableProduct, products.Single(p => p.id == gems).consumeType);
            Assert.Equal(BasePayAgent.ConsumeType.SubscriptionProduct, products.Single(p => p.id == pass).consumeType);
            Assert.Equal(BasePayAgent.ConsumeType.NotConsumableProduct, products.Single(p => p.id == skin).consumeType);
            Assert.All(products, p => Assert.False(string.IsNullOrEmpty(p.id))); // the two broken SKUs are dropped
        }

        [Fact]
        public async Task AFailedProductListingAfterALoginThrowsNothing()
        {
            TestHost.Bootstrap();
            var thrown = new List<Exception>();
            EventHandler<UnobservedTaskExceptionEventArgs> unobserved = (s, e) =>
            {
                lock (thrown) thrown.Add(e.Exception);
            };
            TaskScheduler.UnobservedTaskException += unobserved;
            try
            {
                // No pay service at this address: the SKU listing fails while the login succeeds.
                new Payment(new HttpClient { BaseAddress = new Uri(TestHost.Server.BaseUrl + "/no-pay/") });
                Assert.True((await AccountSdkController.EmailOrPhoneLogin(TestHost.NewAccount(), "Passw0rd1")).Item1);
                // The delay lets the failing listing finish. Collect, WaitForPendingFinalizers and
                // Collect again then finalize any faulted task nobody observed, which is when
                // UnobservedTaskException is raised.
                await Task.Delay(1000);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // Only exceptions that mention this address count, so unobserved faults from other
                // tests in the process don't fail this one.
                lock (thrown) Assert.DoesNotContain(thrown, ex => ex.ToString().Contains("/no-pay/"));
            }
            finally
            {
                TaskScheduler.UnobservedTaskException -= unobserved;
            }
        }

        [Fact]
        public async Task PurchaseRetriesTheClaimUntilThePlayerHasPaid()
        {
            var payment = await SignedIn();
            var sku = NewSku(out var productId);
            Order resolved = null;
            payment.OnPurchaseResolved += o => resolved = o;
            int shown = 0, hidden = 0;
            Action<object, float, string> show = (p, t, e) => shown++;
            Action<object> hide = p => hidden++;
            CommonUiUtil.ShowLoadingAction += show;
            CommonUiUtil.HideLoadingAction += hide;
            try
            {
                // The agent's next payment succeeds with this receipt.
                Store.SetNextPayOutcome(PayState.PAY_SUCCESS, "receipt-1");
                // Started but not awaited, so the test can look at the order while the purchase is
                // still retrying its claim.
                var purchase = payment.Purchase(sku.Id, 2).ToTask();
                // Waits until the service has created the order whose payload names this SKU's
                // product.
                Assert.True(TestHost.WaitUntil(() => TestHost.Server.Orders().Any(o => o.Payload.Contains(productId))));
                var order = TestHost.Server.Orders().Last();
                await Task.Delay(600); // the store has answered; the claim of the unpaid order is refused
                Assert.Equal(OrderStatus.New, TestHost.Server.Orders().Last().Status);
                // One loading screen is shown for the whole purchase, and it stays shown while the
                // claim is refused and retried.
                Assert.Equal(1, shown);
                Assert.Equal(0, hidden);
                // MarkPaid returns the paid order, which carries the third-party id the agent is
                // later confirmed with.
                var paid = TestHost.Server.MarkPaid(order.Id);

                var result = await purchase.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(result.IsOk());
                Assert.Equal(order.Id, result.Data.Id);
                Assert.Equal(OrderStatus.Claimed, result.Data.Status);
                // Quantity 2 times the unit price 100.
                Assert.Equal(200, result.Data.Charged);
                Assert.Equal(order.Id, resolved?.Id);
                Assert.Contains(Cached(), o => o.Id == order.Id && o.Status == OrderStatus.Claimed);
                Assert.Contains(paid.Third_party_order_id, Store.ConfirmPaySuccessCalls);
                // WaitUntil blocks while it polls, so it runs on the thread pool.
                Assert.True(await Task.Run(() => TestHost.WaitUntil(() => hidden == 1))); // Finally runs after the result
            }
            finally
            {
                CommonUiUtil.ShowLoadingAction -= show;
                CommonUiUtil.HideLoadingAction -= hide;
            }
        }

        [Fact]
        public async Task PurchaseFailuresAndTheLoadingScreenSetting()
        {
            // With the loading screen disabled, the check at the end expects no show call across
            // all four purchases.
            var payment = await SignedIn(disableLoadingScreen: true);
            var sku = NewSku(out _);
            var shown = 0;
            Action<object, float, string> show = (p, t, e) => shown++;
            CommonUiUtil.ShowLoadingAction += show;
            try
            {
                Store.PrePayOption = BasePayAgent.PayWayOptionType.OptionCancel;
                // A cancelled payment choice gives Cancelled.
                Assert.Equal(PurchaseErrorKind.Cancelled, (await Get(payment.Purchase(sku.Id, 1))).Error.Error);
                Store.PrePayOption = BasePayAgent.PayWayOptionType.OptionStore;
                var orders = TestHost.Server.Orders().Count;
                Assert.Equal(PurchaseErrorKind.NativePayFailure, (await Get(payment.Purchase(sku.Id, 1))).Error.Error);
                // A store payment that fails natively still creates exactly one order, and that
                // order stays New.
                Assert.Equal(orders + 1, TestHost.Server.Orders().Count);
                Assert.Equal(OrderStatus.New, TestHost.Server.Orders().Last().Status);
                // A GUID no SKU has gives SkuNotFound. A quantity of 0 gives InvalidArguments.
                Assert.Equal(PurchaseErrorKind.SkuNotFound, (await Get(payment.Purchase(Guid.NewGuid(), 1))).Error.Error);
                Assert.Equal(PurchaseErrorKind.InvalidArguments, (await Get(payment.Purchase(sku.Id, 0))).Error.Error);
                Assert.Equal(0, shown);
            }
            finally
            {
                // The agent is shared by every test, so its payment option is put back even if an
                // assertion failed.
                Store.PrePayOption = BasePayAgent.PayWayOptionType.OptionStore;
                CommonUiUtil.ShowLoadingAction -= show;
            }
        }

        [Fact]
        public async Task ListOrderClaimsPaidOrdersAndRestoreCachesTheStoreHistory()
        {
            var payment = await SignedIn();
            var paid = await UnpaidOrder(payment);
            var unpaid = await UnpaidOrder(payment);
            TestHost.Server.MarkPaid(paid.Id);

            var first = (await Get(payment.ListOrder())).Unwrap();
            Assert.Equal(OrderStatus.Claimed, first.Single(o => o.Order.Id == paid.Id).Order.Status);
            Assert.All(first, o => Assert.False(o.Received));
            Assert.Equal(OrderStatus.Claimed, TestHost.Server.Orders().Single(o => o.Id == paid.Id).Status);
            // Listing again does not mark an order received. Only ConfirmOrder does, as the third
            // listing shows.
            Assert.False((await Get(payment.ListOrder())).Unwrap().Single(o => o.Order.Id == paid.Id).Received);
            payment.ConfirmOrder(first.Single(o => o.Order.Id == paid.Id).Order);
            var third = (await Get(payment.ListOrder())).Unwrap();
            Assert.True(third.Single(o => o.Order.Id == paid.Id).Received);
            Assert.False(third.Single(o => o.Order.Id == unpaid.Id).Received);

            var channelId = "GPA." + Guid.NewGuid().ToString("N");
            Store.AddHistoryOrder("legacy_gems", channelId);
            var restored = (await Get(payment.RestoreOrders())).Unwrap();
            // The account has exactly the two service orders created above.
            Assert.Equal(2, restored.Orders.Count);
            Assert.Contains(restored.LegacyOrders, o => o.ThirdPartyOrderId == channelId && o.ProductId == "legacy_gems");
            var count = restored.LegacyOrders.Count;
            // A history entry added after the first restore is not returned, because the restore
            // keeps reusing the history it cached the first time.
            Store.AddHistoryOrder("legacy_gems", "GPA." + Guid.NewGuid().ToString("N"));
            Assert.Equal(count, (await Get(payment.RestoreOrders())).Unwrap().LegacyOrders.Count);

            TestHost.Bootstrap();
            // A new Bootstrap leaves the Payment built before it unable to list, and it answers
            // UnknownError.
            Assert.Equal(ListOrderErrorKind.UnknownError, (await Get(payment.ListOrder())).Error.Error);
        }

        [Fact]
        public async Task UnclaimedOrdersAreListedAndClaimedTogether()
        {
            var payment = await SignedIn();
            var a = await UnpaidOrder(payment);
            var b = await UnpaidOrder(payment);
            var c = await UnpaidOrder(payment);
            TestHost.Server.MarkPaid(a.Id);
            TestHost.Server.MarkPaid(b.Id);

            // Only paid, unclaimed orders are listed, in creation order. The unpaid order c is
            // left out.
            var unclaimed = (await Get(payment.ListUnclaimedOrder())).Unwrap();
            Assert.Equal(new[] { a.Id, b.Id }, unclaimed.Select(o => o.Id));
            // Returns a Task rather than an observable, so it is awaited directly without Get.
            var claimed = (await payment.ClaimUnShippedOrders()).Unwrap();
            Assert.Equal(new[] { a.Id, b.Id }, claimed.Select(o => o.Id));
            Assert.All(claimed, o => Assert.Equal(OrderStatus.Claimed, o.Status));
            Assert.Empty((await Get(payment.ListUnclaimedOrder())).Unwrap());
            Assert.Equal(OrderStatus.New, TestHost.Server.Orders().Single(o => o.Id == c.Id).Status);

            TestHost.Bootstrap();
            Assert.Equal(ListOrderErrorKind.UnknownError, (await Get(payment.ListUnclaimedOrder())).Error.Error);
            Assert.Equal(ClaimOrderErrorKind.UnknownError, (await payment.ClaimUnShippedOrders()).Error.Error);
        }

        [Fact]
        public async Task QueryAndClaimOrderMapTheServiceRefusals()
        {
            var payment = await SignedIn();
            var order = await UnpaidOrder(payment);
            Assert.Equal(order.Payload, (await Get(payment.QueryOrder(order.Id))).Unwrap().Payload);
            // An unknown id gives UnknownError from QueryOrder but OrderNotFound from ClaimOrder.
            Assert.Equal(QueryOrderErrorKind.UnknownError, (await Get(payment.QueryOrder(1))).Error.Error);

            Assert.Equal(ClaimOrderErrorKind.OrderNotFound, (await Get(payment.ClaimOrder(1))).Error.Error);
            // Claiming an unpaid order is refused as OrderNotClaimable. After MarkPaid the claim
            // succeeds, and claiming again gives OrderAlreadyClaimed.
            Assert.Equal(ClaimOrderErrorKind.OrderNotClaimable, (await Get(payment.ClaimOrder(order.Id))).Error.Error);
            var paid = TestHost.Server.MarkPaid(order.Id);
            var claimed = (await Get(payment.ClaimOrder(order.Id))).Unwrap();
            Assert.Equal(OrderStatus.Claimed, claimed.Status);
            Assert.Contains(paid.Third_party_order_id, Store.ConfirmPaySuccessCalls);
            Assert.Equal(ClaimOrderErrorKind.OrderAlreadyClaimed, (await Get(payment.ClaimOrder(order.Id))).Error.Error);

            // A claimed order stays in the "Orders" cache until ConfirmOrder removes it.
            Assert.Contains(Cached(), o => o.Id == order.Id);
            payment.ConfirmOrder(claimed);
            Assert.DoesNotContain(Cached(), o => o.Id == order.Id);
        }

        /// <summary>
        /// Config type that Prop.Receive deserializes the order payload into.
        /// </summary>
        private class Gems : GenericItemConfig
        {
        }

        [Fact]
        public async Task PropGrantsAClaimedOrderAndItsDoneMarksItReceived()
        {
            var payment = await SignedIn();
            var order = await UnpaidOrder(payment);
            var granted = new List<(Gems, Action)>();
            // The order has not been claimed yet, so Receive grants nothing.
            new Prop().Receive<Gems>(order, (config, done) => granted.Add((config, done)));
            Assert.Empty(granted);

            TestHost.Server.MarkPaid(order.Id);
            var claimed = (await Get(payment.ClaimOrder(order.Id))).Unwrap();
            new Prop().Receive<Gems>(claimed, (config, done) => granted.Add((config, done)));
            var (gems, grantDone) = Assert.Single(granted);
            // The granted config comes from the order payload, and its PropId is the "gems" that
            // NewSku gives every SKU.
            Assert.Equal(JsonConvert.DeserializeObject<Gems>(order.Payload).ProductId, gems.ProductId);
            Assert.Equal("gems", gems.PropId);
            // Granting alone does not mark the order received. Calling the done callback does.
            Assert.False((await Get(payment.ListOrder())).Unwrap().Single(o => o.Order.Id == order.Id).Received);

            grantDone();
            Assert.True((await Get(payment.ListOrder())).Unwrap().Single(o => o.Order.Id == order.Id).Received);
        }
    }
}
