/*
 * Fetches the current cash and bank balances and returns a warning text when paying amount would
 * leave the chosen side negative; otherwise, or when the request fails or throws, it returns null
 * and callers show nothing.
 */
using System;
using System.Threading.Tasks;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

public static class CashBankWarning
{
    public static async Task<string?> CheckAsync(IAPIService api, PaymentMode mode, decimal amount, Func<decimal, string> format, decimal alreadyCounted = 0m)
    {
        try
        {
            var r = await api.GetAsync<ResponseModel<CashBankBalance>>("api/accountingreport/ViewCashBankBalance");
            if (r?.IsSuccess != true || r.Data == null) return null;
            // Every mode other than Cash reads the Bank balance.
            var where = mode == PaymentMode.Cash ? "Cash" : "Bank";
            // Example: Cash 500, alreadyCounted 200 and amount 1000 give available 700 and after
            // −300.
            var available = (mode == PaymentMode.Cash ? r.Data.Cash : r.Data.Bank) + alreadyCounted;
            var after = available - amount;
            // A balance of exactly zero gives no warning.
            if (after >= 0) return null;
            return where + " balance would go to −" + format(Math.Abs(after)) + ". If you have not entered your opening balance or the owner's capital yet, add it from Owner money (or Account setup) so the books start from the right figure. You can still save this.";
        }
        catch { return null; }
    }
}
