/*
 * Wraps a backend payment client and a native store pay agent to list SKUs, list, restore and
 * claim orders, and run purchases, turning most failures into Result values inside UniRx
 * observables instead of observable errors. After each login result it lists SKUs and registers
 * their product ids with the default pay agent. A purchase runs as a chain: the agent's pre-pay
 * prompt, a backend request that creates the order, the native store payment reported through the
 * agent's onPay callback, and then a backend claim that is retried while the order is not yet
 * claimable. Claimed and unshipped orders are written into one cached list under a single tag.
 * ListOrder reads that list to flag newly received orders, and ConfirmOrder removes entries from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.Payment.V1;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using CoreKit.Agent;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts.Features
{

    /// <summary>
    /// Each instance owns its own adaptor, backend client and state. The constructor also
    /// subscribes the instance to login results, so every instance lists SKUs again after each
    /// login.
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Source of the AgentHub used to look up pay agents and to reach the shared onPay callback
        /// that CallNativePurchase hooks into.
        /// </summary>
        private AgentAdaptor _adaptor;


        private PayClient Client { get; set; }
        private AccountStateManager StateManager { get; set; }

        /// <summary>
        /// RestoreOrders replaces this object instead of mutating it, and the replacement copies
        /// DisableLoadingScreen so Purchase keeps reading the same flag.
        /// </summary>
        private PaymentState State { get; set; }

        /// <summary>
        /// Raised after a purchased order reaches Claimed and has been written to the cache, just
        /// before Purchase emits its Ok result.
        /// </summary>
        public Action<Order> OnPurchaseResolved;

        /// <summary>
        /// Received is true only when the server lists the order as Claimed and its Id was not in
        /// the cache when ListOrder started.
        /// </summary>
        public struct ClientOrder
        {
            public Order Order { get; set; }
            public bool Received { get; set; }
        }

        /// <summary>
        /// Built from the native agent's order history, mapping its productId and channelOrderId
        /// fields.
        /// </summary>
        public struct LegacyOrder
        {
            public String ProductId { get; set; }
            public String ThirdPartyOrderId { get; set; }
        }

        public struct RestoreOrdersResult
        {
            public List<ClientOrder> Orders { get; set; }
            public List<LegacyOrder> LegacyOrders { get; set; }
        }

        public class ListOrderResult : Result<List<ClientOrder>, Failure<ListOrderErrorKind>>
        {
        }

        /// <summary>
        /// Pairs the backend order with the ParamPay that the store returned, whose extra is later
        /// sent with the claim.
        /// </summary>
        public class NativePurchaseResult : Result<(Order, ParamPay), Failure<PurchaseErrorKind>>
        {
        }

        /// <summary>
        /// Cache key for the single List&lt;Order&gt; that UpsertOrderInCache, ListOrder and
        /// ConfirmOrder all read and rewrite.
        /// </summary>
        private const string CacheTag = "Orders";

        // QueryOrder
        private enum QueryOrderRetryConditionKind
        {
            OrderNotClaimable
        }

        /// <summary>
        /// Thrown inside the claim stage of Purchase so that OnErrorRetry can match on this type
        /// and resubscribe. The message is the kind's name.
        /// </summary>
        private class QueryOrderRetryError : System.Exception
        {
            public QueryOrderRetryError(QueryOrderRetryConditionKind type) : base(type.ToString())
            {
            }
        }

        /// <summary>
        /// Throws when AccountSdkController has no loading parent set. Purchase reads it both when
        /// showing and when hiding the loading window.
        /// </summary>
        private object ShowLoadingCloudSaveParent
        {
            get
            {
                if (AccountSdkController.ShowLoadingCloudSaveParent == null)
                {
                    throw new Exception("先初始化 AccountsUI");
                }

                return AccountSdkController.ShowLoadingCloudSaveParent;
            }
        }


        /// <summary>
        /// BaseAddress must be set on httpClient, because its ToString result becomes the client's
        /// base URL.
        /// </summary>
        public Payment(System.Net.Http.HttpClient httpClient, bool disableLoadingScreen = false)
        {
            Client = new PayClient(httpClient.BaseAddress.ToString(), httpClient);
            StateManager = AccountStateManager.Instance;
            _adaptor = new AgentAdaptor();
            State = new PaymentState()
            {
                DisableLoadingScreen = disableLoadingScreen,
            };

            // Runs InitializePayAgent on every login result, failed ones included, since the
            // success check happens later inside the handler.
            SdkEvents.LoginResultAction += InitializePayAgent;
        }

        /// <summary>
        /// Looks up the agent for the configured default pay type and throws instead of returning
        /// null, so callers never get a null agent.
        /// </summary>
        private BasePayAgent GetPayAgent()
        {
            BasePayAgent agent = _adaptor.AgentHub.GetPayAgent(StateManager.Config.GetDefaultPayTypeKey());
            if (agent == null)
            {
                throw new Exception("PayAgent not found");
            }

            return agent;
        }

        /// <summary>
        /// GetPayAgent runs before the login result is checked, so a missing agent throws here even
        /// when the login failed.
        /// </summary>
        private void InitializePayAgent(IResult<AccountSuccessResult, Failure<AccountFailResult>> result)
        {
            var agent = GetPayAgent();

            // The subscription is started and not stored, so the SKU listing and product
            // registration run in the background once per login event.
            ListSku()
                .Do(res =>
                {
                    // Only a successful login with a successful SKU listing gets here, so Unwrap is
                    // never reached on an error result; a failed listing requests no products.
                    if (result.IsOk() && res.IsOk())
                    {
                        var products = res.Unwrap().Select(sku =>
                        {
                            try
                            {
                                // Item_config holds JSON with the store product id. A null
                                // deserialization result gives a null id, which the filter below
                                // removes.
                                var productId = JsonConvert.DeserializeObject<GenericItemConfig>(sku.Item_config)
                                    ?.ProductId;

                                // Example: a Consumable SKU maps to ConsumableProduct, a
                                // Subscription SKU maps to SubscriptionProduct, and any other type
                                // maps to NotConsumableProduct.
                                var consumeType = sku.Type == SKUType.Consumable
                                    ? BasePayAgent.ConsumeType.ConsumableProduct
                                    : sku.Type == SKUType.Subscription
                                        ? BasePayAgent.ConsumeType.SubscriptionProduct
                                        : BasePayAgent.ConsumeType.NotConsumableProduct;


                                UnityEngine.Debug.Log($"sku:{sku.Id} productId:{productId} consumeType:{consumeType}");
                                return new BasePayAgent.ProductRequestInfo
                                {
                                    id = productId,
                                    consumeType = consumeType
                                };
                            }
                            catch (JsonException _)
                            {
                                // A JSON error for one SKU yields the default value instead of
                                // ending the whole listing.
                                return default;
                            }
                        }).Where(product => !String.IsNullOrEmpty(product.id)).ToArray();


                        UnityEngine.Debug.Log($"callRequestProductInfo in accounts: {products.Length}");
                        // The agent receives only SKUs whose product id is non-empty, so the count
                        // logged above can be lower than the number of SKUs.
                        agent.callRequestProductInfo(products);
                    }
                })
                .Subscribe();
        }

        //ListSKU
        public IObservable<IResult<List<SKU>, Failure<ListSkuErrorKind>>> ListSku()
        {
            // Returns to the main thread before mapping, and every exception becomes an Err with
            // UnknownError, so subscribers always get exactly one Result.
            return Client.ListSKUAsync(new ListSKURequest())
                .ToObservable()
                .ObserveOnMainThread()
                .Select(
                    reply => Result<List<SKU>, Failure<ListSkuErrorKind>>.Ok(reply.Skus.ToList())
                )
                .Catch((Exception ex) =>
                    Observable.Return(
                        Result<List<SKU>, Failure<ListSkuErrorKind>>.Err(new Failure<ListSkuErrorKind>
                        {
                            Error = ListSkuErrorKind.UnknownError,
                            Exception = ex
                        })
                    )
                );
        }

        // Restore
        public IObservable<IResult<RestoreOrdersResult, Failure<ListOrderErrorKind>>> RestoreOrders()
        {
            
            // The native history is fetched only while nothing is cached. A 5-second timeout or
            // any other failure yields an empty list that is not cached, so the next call asks the
            // agent again.
            var legacyOrdersStream = State.LegacyOrdersCache == null
                ? AgentHub.Instance.Pay.callGetHistoryOrders(String.Empty)
                    .ToObservable()
                    .Timeout(TimeSpan.FromSeconds(5))
                    .Select(orders =>
                    {
                        // Only a successful fetch stores the legacy orders, and later calls return
                        // that cached list without querying the agent again.
                        State = new PaymentState
                        {
                            DisableLoadingScreen = State.DisableLoadingScreen,
                            LegacyOrdersCache = orders.Select(order => new LegacyOrder
                            {
                                ProductId = order.productId,
                                ThirdPartyOrderId = order.channelOrderId,
                            }).ToList()
                        };
                        return State.LegacyOrdersCache;
                    })
                    .Catch((TimeoutException ex) => Observable.Return(new List<LegacyOrder>()))
                    .Catch((Exception ex) =>
                    {
                        Debug.LogError(ex);
                        return Observable.Return(new List<LegacyOrder>());

                    })
                : Observable.Return(State.LegacyOrdersCache);

            // Each source emits once, so CombineLatest emits one combined value. An Err from
            // ListOrder passes through Map unchanged, and legacy orders are attached only to an
            // Ok.
            return ListOrder().CombineLatest(legacyOrdersStream, (result, legacyOrders) =>
                result.Map(orders => new RestoreOrdersResult
                {
                    Orders = orders,
                    LegacyOrders = legacyOrders,
                }));
        }

        // ListOrder
        public IObservable<IResult<List<ClientOrder>, Failure<ListOrderErrorKind>>> ListOrder()
        {
            // Snapshot of cached ids taken before the server call. Received is computed against
            // it, not against the cache as updated by the claims below.
            var originOrders = StateManager.Cache.GetObject<List<Order>>(CacheTag) ?? new List<Order>();
            var orderIdsInCache = originOrders.Select(order => order.Id).ToList();

            // Claims every Paid order concurrently with empty extra data and caches the successful
            // claims, then maps the full server listing. Example: A is Paid and its claim
            // succeeds, B is Claimed and not cached, C is Claimed and cached. A carries the claim
            // reply's order with Received false, B has Received true, and C has Received false.
            return Client.ListOrderAsync(new ListOrderRequest())
                .ToObservable()
                .ObserveOnMainThread()
                .SelectMany(reply => Task.WhenAll(reply.Orders
                        .Where(o => o.Status == OrderStatus.Paid)
                        .Select(order => ClaimOrder(order.Id, "").ToTask())
                        .ToList()
                        .AsEnumerable())
                    .ToObservable()
                    .ObserveOnMainThread()
                    .Select(claimResults => claimResults.Where(r => r.IsOk()).Select(r => UpsertOrderInCache(r.Data)).ToList())
                    .SelectMany(claimedOrders => Observable.Return(
                        Result<List<ClientOrder>, Failure<ListOrderErrorKind>>.Ok(reply.Orders.Select(order =>
                        {
                            // The claim reply's order can carry the updated status. A Paid order
                            // whose claim failed has no match and keeps its listed form.
                            var claimedOrder =  claimedOrders.FirstOrDefault(o => o.Id == order.Id);
                            
                            return new ClientOrder
                            {
                                Order = order.Status == OrderStatus.Paid ? ( claimedOrder == null ? order : claimedOrder) :  order,
                                Received = order.Status == OrderStatus.Claimed && !orderIdsInCache.Contains(order.Id),
                            };
                        }).ToList())
                    ))
                )
                .Catch((Exception ex) =>
                    Observable.Return(
                        Result<List<ClientOrder>, Failure<ListOrderErrorKind>>.Err(new Failure<ListOrderErrorKind>
                        {
                            Error = ListOrderErrorKind.UnknownError,
                            Exception = ex
                        })
                    )
                );
        }

        // ListUnclaimedOrder
        public IObservable<IResult<List<Order>, Failure<ListOrderErrorKind>>> ListUnclaimedOrder()
        {
            // Every unshipped order returned by the server is upserted into the cache as it passes
            // through the Select.
            return Client.ListUnshippedOrdersAsync()
                .ToObservable()
                .ObserveOnMainThread()
                .Select(
                    reply => Result<List<Order>, Failure<ListOrderErrorKind>>.Ok(
                        reply.Orders.Select(UpsertOrderInCache).ToList()
                    )
                )
                .Catch((Exception ex) =>
                    Observable.Return(
                        Result<List<Order>, Failure<ListOrderErrorKind>>.Err(new Failure<ListOrderErrorKind>
                        {
                            Error = ListOrderErrorKind.UnknownError,
                            Exception = ex
                        })
                    )
                );
        }

        // Purchase
        public IObservable<IResult<Order, Failure<PurchaseErrorKind>>> Purchase(Guid skuId, int quantity)
        {
            // Any pay-way option other than OptionCancel continues with the reply's Extra string.
            // Cancelling yields an Err with Cancelled.
            IObservable<IResult<string, Failure<PurchaseErrorKind>>> PrePay() => GetPayAgent().callPrePayInfo()
                .ToObservable()
                .ObserveOnMainThread()
                .Select(reply =>
                {
                    if (reply.PayWayOptionType != BasePayAgent.PayWayOptionType.OptionCancel)
                    {
                        return Result<String, Failure<PurchaseErrorKind>>.Ok(reply.Extra);
                    }

                    return Result<String, Failure<PurchaseErrorKind>>.Err(new Failure<PurchaseErrorKind>
                    {
                        Error = PurchaseErrorKind.Cancelled,
                    });
                });

            // Sends the SKU, the quantity and the pre-pay extra. The Ok result carries the order
            // that the backend created.
            IObservable<IResult<Order, Failure<PurchaseErrorKind>>> Purchase(string extra) =>
                Client.PurchaseAsync(new PurchaseRequest
                    {
                        Sku_id = skuId,
                        Qty = quantity,
                        Extra = extra
                    })
                    .ToObservable()
                    .ObserveOnMainThread()
                    .Select(reply => Result<Order, Failure<PurchaseErrorKind>>.Ok(reply.Order))
                    .Catch((ApiException<ErrorResponse> ex) =>
                    {
                        // The backend error codes InvalidArguments and NotFound map to specific
                        // kinds, and every other code is reported as UnKnowError.
                        switch ((PayErrorCode)ex.Result.Error)
                        {
                            case PayErrorCode.InvalidArguments:
                                return ex.ToObservablePurchaseErr(PurchaseErrorKind.InvalidArguments);
                            case PayErrorCode.NotFound:
                                return ex.ToObservablePurchaseErr(PurchaseErrorKind.SkuNotFound);
                        }


                        return ex.ToObservablePurchaseErr(PurchaseErrorKind.UnKnowError);
                    })
                    .Catch((Exception ex) =>
                        Observable.Return(
                            Result<Order, Failure<PurchaseErrorKind>>.Err(new Failure<PurchaseErrorKind>
                                {Error = PurchaseErrorKind.UnKnowError, Exception = ex})
                        )
                    );

            IObservable<IResult<(Order, ParamPay), Failure<PurchaseErrorKind>>> CallNativePurchase(
                CoreKit.Config.UniversalSdkType type,
                Order order)
            {
                Debug.Log("CallNativePurchase");
                // The agent is chosen by the type passed in, which Purchase takes from the
                // configured default pay type key.
                var agent = this._adaptor.AgentHub.GetPayAgent(type);
                var subject =
                    new AsyncSubject<(ParamPay, PayState, SdkAgent)>();

                // Checked before the onPay handler is added, so a missing agent leaves no handler
                // registered.
                if (agent is null)
                {
                    throw new Exception("invalid agent");
                }

                // This handler is added to the shared onPay callback on every purchase and removes
                // itself on the first pay callback it receives. The callback is not filtered by
                // agent or order id.
                Action<ParamPay, PayState, SdkAgent> onPay = null;
                onPay = (paramPay, state, currentAgent) =>
                {
                    this._adaptor.AgentHub.Callback.onPay -= onPay;
                    Debug.Log("receive agent callback");
                    Debug.Log($"agent onPayCallback receive: {paramPay}");
                    Debug.Log($"is the some agent: {currentAgent == agent}");
                    subject.OnNext((paramPay, state, currentAgent));
                    Debug.Log("call on next");
                    try
                    {
                        // Completing after the first value makes the native result a single
                        // emission, so AndThen continues exactly once per purchase. The
                        // AsyncSubject keeps that value for a subscriber that comes later.
                        subject.OnCompleted();
                    }
                    catch (System.Exception ee)
                    {
                        Debug.Log("on completed exception");
                        Debug.LogException(ee);
                    }

                    Debug.Log("call on completed");
                };
                this._adaptor.AgentHub.Callback.onPay += onPay;

                // The order payload must deserialize to a config with a non-empty ProductId. A
                // parse error and an empty id both raise the same message.
                GenericItemConfig option;


                try
                {
                    option = JsonConvert.DeserializeObject<GenericItemConfig>(order.Payload);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("ProductId not found in payload");
                }

                if (string.IsNullOrEmpty(option.ProductId))
                {
                    throw new System.Exception("ProductId not found in payload");
                }

                Debug.Log($"call pay {order.Id}, payload: {order.Payload}");
                // The handler is registered before callPay, and the AsyncSubject keeps its result
                // until the subscription below, so a store callback raised synchronously inside
                // callPay is not missed.
                agent.callPay(
                    order.Id.ToString(),
                    option.ProductId,
                    order.Sku_name,
                    order.Charged,
                    order.Extra
                );

                Debug.Log($"call pay {order.Id} finished, payload: {order.Payload}");
                // The Where always passes and only logs each tuple. The Select then maps
                // PAY_SUCCESS to Ok, PAY_FAILURE to NativePayFailure, PAY_CANCEL to Cancelled, and
                // PAY_OTHER or any other state to UnKnowError.
                return subject.Where(tuple =>
                    {
                        Debug.Log("receive subject");
                        Debug.Log(
                            new
                            {
                                Order = tuple.Item1,
                                OrderId = tuple.Item1.orderId,
                                State = tuple.Item2,
                                Result = tuple.Item3 == agent
                            }
                        );

                        return true;
                    })
                    .Select(tuple =>
                        tuple.Item2 switch
                        {
                            PayState.PAY_SUCCESS => Result<
                                (Order, ParamPay),
                                Failure<PurchaseErrorKind>>.Ok((order, tuple.Item1)),
                            PayState.PAY_FAILURE => Result<
                                    (Order, ParamPay),
                                    Failure<PurchaseErrorKind>>
                                .Err(new Failure<PurchaseErrorKind>
                                {
                                    Error = PurchaseErrorKind.NativePayFailure
                                }),
                            PayState.PAY_CANCEL => Result<(Order, ParamPay), Failure<PurchaseErrorKind>>
                                .Err(new Failure<PurchaseErrorKind>
                                {
                                    Error = PurchaseErrorKind.Cancelled
                                }),
                            PayState.PAY_OTHER or _ => Result<(Order, ParamPay), Failure<PurchaseErrorKind>>
                                .Err(new Failure<PurchaseErrorKind>
                                {
                                    Error = PurchaseErrorKind.UnKnowError
                                })
                        }
                    )
                    .Catch((Exception ex) =>
                    {
                        // Errors raised inside this pipeline become an UnKnowError result instead
                        // of an observable error.
                        Debug.LogException(ex);
                        Debug.LogError("call native purchase failed");
                        return Observable.Return(
                            Result<(Order, ParamPay), Failure<PurchaseErrorKind>>.Err(new Failure<PurchaseErrorKind>
                            {
                                Error = PurchaseErrorKind.UnKnowError
                            })
                        );
                    });
            }

            // Chains the pre-pay extra into the backend order, then into the native (order,
            // ParamPay) pair, then into the claimed order. The loading window is shown as soon as
            // PrePay emits anything, a Cancelled result included.
            return PrePay()
                .Do(a =>
                {
                    if (!this.State.DisableLoadingScreen)
                    {
                        CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, 30, "");
                    }
                })
                .AndThen(extra => Purchase(extra))
                .AndThen(order =>
                {
                    // The same default pay type key used by GetPayAgent picks the native agent.
                    return CallNativePurchase(
                        StateManager.Config.GetDefaultPayTypeKey(),
                        order);
                })
                .AndThen(
                    result =>
                    {
                        var (order, paramPay) = result;
                        // Wrapped in Observable.Create so that each subscription, including every
                        // resubscription by OnErrorRetry, starts a new ClaimOrder call with the
                        // store's paramPay.extra.
                        return Observable
                            .Create<IResult<Order, Failure<ClaimOrderErrorKind>>>(observer =>
                            {
                                this.ClaimOrder(order.Id, paramPay.extra)
                                    .Do(r =>
                                    {
                                        observer.OnNext(r);
                                        observer.OnCompleted();
                                    })
                                    .Catch((Exception ex) =>
                                    {
                                        observer.OnError(ex);
                                        return Observable.Empty<IResult<Order, Failure<ClaimOrderErrorKind>>>();
                                    })
                                    .Subscribe();

                                // Returning Disposable.Empty means that disposing this
                                // subscription does not stop a claim request already in flight.
                                return Disposable.Empty;
                            })
                            .MapErr(e =>
                            {
                                Debug.Log($"ClaimOrder.MapErr: {e}");
                                switch (e.Error)
                                {
                                    case ClaimOrderErrorKind.OrderAlreadyClaimed:
                                        return new Failure<PurchaseErrorKind>
                                        {
                                            Error = PurchaseErrorKind.OrderAlreadyClaimed,
                                            Exception = e.Exception
                                        };
                                    case ClaimOrderErrorKind.InvalidArguments:
                                        return new Failure<PurchaseErrorKind>
                                        {
                                            Error = PurchaseErrorKind.InvalidArguments,
                                            Exception = e.Exception
                                        };
                                    case ClaimOrderErrorKind.OrderNotClaimable:
                                    case ClaimOrderErrorKind.OrderClosed:
                                    case ClaimOrderErrorKind.OrderNotFound:
                                    case ClaimOrderErrorKind.UnknownError:
                                    default:
                                        throw new QueryOrderRetryError(QueryOrderRetryConditionKind.OrderNotClaimable);
                                }
                            })
                            .AndThen(r =>
                            {
                                Debug.Log($"ClaimOrder.AndThen: {order?.Id}");
                                // A null order ends with OrderNotFound, New, Placed and Paid throw
                                // the retry error, Claimed succeeds, and Expired ends with
                                // OrderHasBeenExpired. Any other status throws
                                // ArgumentOutOfRangeException, which the retry handler does not
                                // match.
                                switch (r)
                                {
                                    case null:
                                        return Observable.Return(
                                            Result<Order, Failure<PurchaseErrorKind>>.Err(
                                                new Failure<PurchaseErrorKind>
                                                    {Error = PurchaseErrorKind.OrderNotFound})
                                        );
                                    case var o when o.Status == OrderStatus.New
                                                    || o.Status == OrderStatus.Placed
                                                    || o.Status == OrderStatus.Paid:
                                        throw new QueryOrderRetryError(QueryOrderRetryConditionKind.OrderNotClaimable);
                                    case var o when o.Status == OrderStatus.Claimed:
                                        return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Ok(r));
                                    case var o when o.Status == OrderStatus.Expired:
                                        return Observable.Return(
                                            Result<Order, Failure<PurchaseErrorKind>>.Err(
                                                new Failure<PurchaseErrorKind>
                                                    {Error = PurchaseErrorKind.OrderHasBeenExpired})
                                        );
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            })
                            .AndThen(order =>
                            {
                                Debug.Log($"ClaimOrder.AndThen.AndThen: {order.Id}");
                                // The cache write and the OnPurchaseResolved event happen only
                                // after the status has been confirmed as Claimed.
                                this.UpsertOrderInCache(order);
                                Debug.Log($"OnPurchaseResolved: {order.Id}");
                                this.OnPurchaseResolved?.Invoke(order);
                                Debug.Log($"OnPurchaseResolved.Invoked: {order.Id}");
                                return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Ok(order));
                            })
                            // Retry if got claim error
                            .OnErrorRetry((QueryOrderRetryError ex) =>
                            {
                                Debug.LogError("claimOrder retrying... " + ex.Message);
                            }, 15, TimeSpan.FromSeconds(2));
                    }
                )
                .Finally(() =>
                {
                    // Runs on completion, on error or on disposal, so the window opened after
                    // PrePay is always hidden under the same flag.
                    if (!this.State.DisableLoadingScreen)
                    {
                        CommonUiUtil.HideLoadingWindow(this.ShowLoadingCloudSaveParent);
                    }
                });
        }

        /// <summary>
        /// Reads the cached list, treating a missing list as empty, drops any entry with the same
        /// Id, appends the order and saves. Example: a cache of [1, 2] updated with order 1 becomes
        /// [2, 1]. The same order is returned so this can be used directly inside Select.
        /// </summary>
        private Order UpsertOrderInCache(Order order)
        {
            Debug.Log("UpsertOrderInCache: " + order.Id);
            var originOrders = StateManager.Cache.GetObject<List<Order>>(CacheTag);
            if (originOrders == null)
            {
                originOrders = new List<Order>();
            }

            Debug.Log("UpsertOrderInCache.GetOriginOrders: " + order.Id);
            // An entry with the same Id is replaced, so an order whose fields changed, such as its
            // status, appears once.
            var newOrders = originOrders.Where(o => o.Id != order.Id).Concat(new[] {order}).ToList();
            StateManager.Cache.SaveObject(CacheTag, newOrders);
            Debug.Log("UpsertOrderInCache.SaveObject: " + order.Id);

            return order;
        }

        // Confirm Order
        public void ConfirmOrder(Order order)
        {
            // Only Claimed orders are removed from the cache. Orders with any other status leave
            // it untouched.
            if (order.Status == OrderStatus.Claimed)
            {
                var originOrders = StateManager.Cache.GetObject<List<Order>>(CacheTag) ?? new List<Order>();
                StateManager.Cache.SaveObject(CacheTag, originOrders.Where(o => o.Id != order.Id).ToList());
            }
        }

        // QueryOrder
        public IObservable<IResult<Order, Failure<QueryOrderErrorKind>>> QueryOrder(long orderId)
        {
            // Returns the server's order unchanged. Every failure becomes UnknownError, without
            // looking at API error codes.
            return Client.QueryOrderAsync(new QueryOrderRequest
                {
                    Order_id = orderId
                })
                .ToObservable()
                .ObserveOnMainThread()
                .Select(reply => Result<Order, Failure<QueryOrderErrorKind>>.Ok(reply.Order))
                .Catch((Exception ex) => Observable.Return(Result<Order, Failure<QueryOrderErrorKind>>.Err(
                    new Failure<QueryOrderErrorKind>
                    {
                        Error = QueryOrderErrorKind.UnknownError,
                        Exception = ex
                    })));
        }

        // Claim
        public IObservable<IResult<Order, Failure<ClaimOrderErrorKind>>> ClaimOrder(long orderId, string extra = "")
        {
            Debug.Log("ClaimOrder: " + orderId);
            // On success the returned order is cached before the pay agent is told that its
            // third-party order id was paid. If GetPayAgent throws at that point, the outer catch
            // reports UnknownError even though the order is already cached.
            var reply = Client.ClaimAsync(new ClaimRequest
                {
                    Order_id = orderId,
                    Claim_extra = extra,
                })
                .ToObservable()
                .ObserveOnMainThread()
                .Select(claimed =>
                {
                    var result = Result<Order, Failure<ClaimOrderErrorKind>>.Ok(UpsertOrderInCache(claimed.Order));
                    // Unwrap is called on a result that was just built as Ok, so it yields the
                    // cached order.
                    Debug.Log("ClaimOrder.result: " + result.Unwrap());
                    GetPayAgent().callConfirmPaySuccess(claimed.Order.Third_party_order_id);
                    return result;
                });

            return reply
                .Catch((ApiException<ErrorResponse> e) =>
                {
                    // The backend error code is cast to PayErrorCode, and codes without a case
                    // fall back to UnknownError.
                    switch ((PayErrorCode)e.Result.Error)
                    {
                        case PayErrorCode.InvalidArguments:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.InvalidArguments);
                        case PayErrorCode.OrderAlreadyClaimed:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.OrderAlreadyClaimed);
                        case PayErrorCode.NotFound:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.OrderNotFound);
                        // OrderNotPaid and OrderNotClaimable both mean the order is not claimable
                        // yet, which Purchase treats as retryable. OrderClosed marks the order as
                        // closed.
                        case PayErrorCode.OrderNotPaid:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.OrderNotClaimable);
                        case PayErrorCode.OrderNotClaimable:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.OrderNotClaimable);
                        case PayErrorCode.OrderClosed:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.OrderClosed);
                        default:
                            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.UnknownError);
                    }
                })
                .Catch((Exception ex) => Observable.Return(Result<Order, Failure<ClaimOrderErrorKind>>.Err(
                    new Failure<ClaimOrderErrorKind>
                    {
                        Error = ClaimOrderErrorKind.UnknownError,
                        Exception = ex
                    })));
        }

        // Claim Unshipped Orders
        public async Task<IResult<List<Order>, Failure<ClaimOrderErrorKind>>> ClaimUnShippedOrders()
        {
            // Claims every unshipped order on the server in one call and caches each returned
            // order. Only InvalidArguments and OrderAlreadyClaimed are mapped; anything else is
            // logged and reported as UnknownError.
            var reply = await Result.FromHttpRequest<ListOrderReply, Exception>(Client.ClaimUnshippedOrdersAsync());

            // On success every returned order is upserted into the cache, and the list keeps the
            // server's order.
            if (reply.IsOk())
            {

                return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Ok(
                    reply.Data.Orders.Select(UpsertOrderInCache).ToList());
            }

            // Errors that are not API exceptions, and API codes without a case here, fall through
            // to the logged UnknownError below.
            if (reply.Error is ApiException<ErrorResponse> e)
            {
                switch ((PayErrorCode)e.Result.Error)
                {
                    case PayErrorCode.InvalidArguments:
                        return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Err(
                            new Failure<ClaimOrderErrorKind>
                                {Error = ClaimOrderErrorKind.InvalidArguments, Exception = e});
                    case PayErrorCode.OrderAlreadyClaimed:
                        return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Err(
                            new Failure<ClaimOrderErrorKind>
                                {Error = ClaimOrderErrorKind.OrderAlreadyClaimed, Exception = e});
                }
            }

            Debug.LogError(reply.Error);

            return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Err(
                new Failure<ClaimOrderErrorKind>
                    {Error = ClaimOrderErrorKind.UnknownError, Exception = reply.Error});
        }
    }
}
