/*
 * Shows the owner's capital, drawings and opening-balance transactions and lets the user add or
 * delete them. Store settings are loaded first, then the transaction list. After a confirmed add
 * dialog or a successful delete, the whole list is fetched again from the server, replacing
 * _items. Static helpers turn each transaction into a title, a signed amount text and an accent
 * colour.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    [Authorize]
    [Authorize(Policy = "JournalEntryFeature.View")]
    [Route("/owner-money")]
    public partial class OwnerMoney : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;

        /// <summary>
        /// Null until the first load completes; after that it is never null, because a missing
        /// response or missing data becomes an empty list.
        /// </summary>
        private List<GetOwnerTransaction>? _items;

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            var r = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetOwnerTransaction>>>>("api/ownermoney/ViewOwnerTransactions");
            // Only the Items of the returned page are kept; no paging parameters are sent.
            _items = r?.Data?.Items ?? new List<GetOwnerTransaction>();
        }

        /// <summary>
        /// Every type other than Capital and Drawings gets the opening-balance title, and any
        /// payment mode other than Cash is labelled Bank.
        /// </summary>
        private static string TitleOf(GetOwnerTransaction t) => t.Type switch
        {
            OwnerTransactionType.Capital => "Owner added money",
            OwnerTransactionType.Drawings => "Owner took money out",
            _ => "Opening balance — " + (t.PaymentMode == PaymentMode.Cash ? "Cash" : "Bank")
        };

        /// <summary>
        /// Drawings always get a minus sign whatever the stored sign; a negative opening balance of
        /// -250 becomes "−" plus FormatAmount(250).
        /// </summary>
        private string AmountOf(GetOwnerTransaction t) => t.Type switch
        {
            OwnerTransactionType.Drawings => "−" + FormatAmount(t.Amount),
            OwnerTransactionType.OpeningBalance when t.Amount < 0 => "−" + FormatAmount(Math.Abs(t.Amount)),
            _ => FormatAmount(t.Amount)
        };

        private static string AccentOf(GetOwnerTransaction t) => t.Type switch
        {
            OwnerTransactionType.Capital => "#2e7d32",
            OwnerTransactionType.Drawings => "#ef6c00",
            _ => "#1976d2"
        };

        /// <summary>
        /// Any type other than Capital gets the "took money out" title.
        /// </summary>
        private async Task OpenAsync(OwnerTransactionType type)
        {
            var p = new DialogParameters { ["Type"] = type };
            var r = await (await DialogService.ShowAsync<OwnerMoneyDialog>(
                type == OwnerTransactionType.Capital ? "I added money" : "I took money out",
                p, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
            if (r is not null && !r.Canceled) await LoadAsync();
        }

        private async Task DeleteAsync(Guid id)
        {
            var yes = await DialogService.ShowMessageBox("Delete entry",
                "Delete this entry? Your cash/bank balance and reports will be corrected.", "Delete", null, "Cancel");
            // Both Cancel and dismissing the box (null) return without calling the API.
            if (yes != true) return;
            await RunBusy(async () =>
            {
                var res = await ApiService.DeleteAsync<ResponseModel<object>>($"api/ownermoney/DeleteOwnerTransaction/{id}");
                if (res?.IsSuccess == true) { ShowSuccess("Deleted", 1500); await LoadAsync(); }
                else ShowError(res?.Message ?? "Could not delete", 2500);
            });
        }
    }
}
