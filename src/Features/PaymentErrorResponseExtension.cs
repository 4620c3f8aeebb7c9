/*
 * Turns an ApiException carrying an ErrorResponse into a ready-made failed result stream. This
 * lets purchase and claim-order calls return their error in the same IObservable shape as a
 * success. Each helper puts the exception and the chosen error kind into a Failure and emits it
 * once as an Err through Observable.Return.
 */
using System;
using BraroNia.Payment.V1;
using BraroNia.Services.Core;
using UniRx;

namespace BraroNia.Services.Accounts.Features
{
    public static class PaymentErrorResponseExtension
    {
        public static IObservable<IResult<Order, Failure<PurchaseErrorKind>>> ToObservablePurchaseErr(this ApiException<ErrorResponse> e, PurchaseErrorKind errorKind)
        {
            return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Err(new Failure<PurchaseErrorKind>
            {
                Error = errorKind,
                Exception = e
            }));
        }
        
        public static IObservable<IResult<Order, Failure<ClaimOrderErrorKind>>> ToObservableClaimOrderErr(this ApiException<ErrorResponse> e, ClaimOrderErrorKind errorKind)
        {
            return Observable.Return(Result<Order, Failure<ClaimOrderErrorKind>>.Err(new Failure<ClaimOrderErrorKind>
            {
                Error = errorKind,
                Exception = e
            }));
        }
    }
}
