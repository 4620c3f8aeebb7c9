/*
 * Gives names to the concrete result types of payment operations. Each is a Result whose success
 * value is an Order or a list of SKUs or Orders, and whose error is a Failure tagged with that
 * operation's error-kind enum.
 */
using BraroNia.Payment.V1;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Features
{
    public class ListSkuResult : Result<System.Collections.Generic.List<SKU>, Failure<ListSkuErrorKind>>
    {
        
    }
    
    public class ListUnclaimedOrderResult : Result<System.Collections.Generic.List<Order>, Failure<ListOrderErrorKind>>
    {
        
    }
    
    public class PurchaseResult : Result<Order, Failure<PurchaseErrorKind>>
    {
        
    }

    public class QueryOrderResult : Result<Order, Failure<QueryOrderErrorKind>>
    {
        
    }

    public class ClaimOrderResult : Result<Order, Failure<ClaimOrderErrorKind>>
    {
        
    }
    
    public class ClaimUnShippedOrdersResult : Result<System.Collections.Generic.List<Order>, Failure<ClaimOrderErrorKind>>
    {
        
    }
}
