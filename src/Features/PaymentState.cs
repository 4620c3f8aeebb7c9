/*
 * Holds payment-flow state: whether the loading screen is suppressed, and a cached list of legacy
 * orders.
 */
using System.Collections.Generic;
using BraroNia.Services.Accounts.Utils;

namespace BraroNia.Services.Accounts.Features
{
    public struct PaymentState
    {
        public bool DisableLoadingScreen { get; set; }
        
        public List<Payment.LegacyOrder> LegacyOrdersCache { get; set; }
    }
}
