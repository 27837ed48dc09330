/*
 * Merges sales and purchases into one list, newest first, and shows it as a single table. Startup
 * awaits LoadStoreSettingsAsync and then LoadData. LoadData fetches the sales list and then the
 * purchase list, maps each record into a TransactionRow and sorts the combined rows by date.
 * BuildContent reads those rows on every render. It draws a progress bar while IsBusy is true,
 * then either the table or an empty-state panel. Header and row cells both go through AddCell,
 * which uses two sequence numbers per cell.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Finance.Reports
{
    public class AllTransactionsReport : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = null!;

        /// <summary>
        /// Filled only by LoadData and read by BuildContent on every render.
        /// </summary>
        private readonly List<TransactionRow> _rows = new();

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadData();
        }

        private async Task LoadData()
        {
            await RunBusy(async () =>
            {
                // Cleared first so that a repeated load replaces the rows instead of appending
                // duplicates.
                _rows.Clear();
                var salesResult = await ApiService.GetAsync<ResponseModel<Domain.DTOs.PagedResult<List<GetSales>>>>("api/sales/ViewSalesList");

                // A null response, null Data or null Items adds no sale rows, and the purchase
                // fetch still runs.
                if (salesResult?.Data?.Items != null)
                {
                    // A sale without DisplayDate is dated BusinessClock.Today, so it sorts among
                    // today's rows. GrandTotal is copied unchanged for both kinds, so only the
                    // Type column tells a sale from a purchase.
                    _rows.AddRange(salesResult.Data.Items.Select(s => new TransactionRow
                    {
                        Date = s.DisplayDate ?? BusinessClock.Today,
                        InvoiceNo = s.InvoiceNo,
                        PartyName = s.Party?.Name ?? "-",
                        TransactionType = "Sale",
                        Amount = s.GrandTotal
                    }));
                }

                var purchaseResult = await ApiService.GetAsync<ResponseModel<Domain.DTOs.PagedResult<List<GetPurchase>>>>("api/purchase/ViewPurchaseList");

                if (purchaseResult?.Data?.Items != null)
                {
                    _rows.AddRange(purchaseResult.Data.Items.Select(p => new TransactionRow
                    {
                        Date = p.DisplayDate ?? BusinessClock.Today,
                        InvoiceNo = p.InvoiceNo,
                        PartyName = p.Party?.Name ?? "-",
                        TransactionType = "Purchase",
                        Amount = p.GrandTotal
                    }));
                }

                // Comparing b to a sorts descending, newest first. List.Sort is not stable, so
                // rows that share a date have no guaranteed order.
                _rows.Sort((a, b) => b.Date.CompareTo(a.Date));
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "Class", "pa-2");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            // Not exclusive with the branch below: while busy with no rows yet, the bar and the
            // empty panel render together.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(0);
                builder.AddComponentParameter(1, "Color", Color.Primary);
                builder.AddComponentParameter(2, "Indeterminate", true);
                builder.AddComponentParameter(3, "Class", "my-2");
                builder.CloseComponent();
            }

            // The table and the empty panel use separate sequence ranges (4–8 and 9–12), so the
            // renderer treats them as different subtrees when it switches between them.
            if (_rows.Any())
            {
                builder.OpenComponent<MudTable<TransactionRow>>(4);
                builder.AddComponentParameter(5, "Items", _rows);
                builder.AddComponentParameter(6, "Hover", true);
                builder.AddComponentParameter(7, "HeaderContent", (RenderFragment)BuildHeader);
                // The table calls this per item, turning each TransactionRow into a fragment that
                // BuildRow fills with cells.
                builder.AddComponentParameter(8, "RowTemplate", (RenderFragment<TransactionRow>)(row => rowBuilder => BuildRow(rowBuilder, row)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudPaper>(9);
                builder.AddComponentParameter(10, "Class", "d-flex flex-column align-center justify-center py-6");
                builder.AddComponentParameter(11, "Elevation", 0);
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildEmptyState);
                builder.CloseComponent();
            }
        }

        private static void BuildHeader(RenderTreeBuilder builder)
        {
            // Sequences step by two because AddCell also uses sequence + 1. For example, Amount
            // opens MudTh at 8 and sets its ChildContent at 9.
            AddCell<MudTh>(builder, 0, "Date");
            AddCell<MudTh>(builder, 2, "Invoice/Bill no");
            AddCell<MudTh>(builder, 4, "Party");
            AddCell<MudTh>(builder, 6, "Type");
            AddCell<MudTh>(builder, 8, "Amount");
        }

        private void BuildRow(RenderTreeBuilder builder, TransactionRow row)
        {
            // The "/" in this format is replaced by the current culture's date separator.
            AddCell<MudTd>(builder, 0, row.Date.ToString("dd/MM/yyyy"));
            AddCell<MudTd>(builder, 2, row.InvoiceNo);
            AddCell<MudTd>(builder, 4, row.PartyName);
            AddCell<MudTd>(builder, 6, row.TransactionType);
            AddCell<MudTd>(builder, 8, FormatAmount(row.Amount));
        }

        private static void BuildEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIcon>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Filled.Warning);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "Size", Size.Large);
            builder.AddComponentParameter(4, "Class", "mb-2");
            builder.CloseComponent();

            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Typo", Typo.h6);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, "No Transaction Found")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(8);
            builder.AddComponentParameter(9, "Typo", Typo.caption);
            builder.AddComponentParameter(10, "Class", "mud-text-secondary");
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, "We could not find any transactions.")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens TCell at sequence and passes value as ChildContent at sequence + 1, so consecutive
        /// calls need a gap of two. The inner fragment restarts at 0 because it builds its own
        /// subtree.
        /// </summary>
        private static void AddCell<TCell>(RenderTreeBuilder builder, int sequence, object? value) where TCell : IComponent
        {
            builder.OpenComponent<TCell>(sequence);
            builder.AddComponentParameter(sequence + 1, "ChildContent", (RenderFragment)(content => content.AddContent(0, value)));
            builder.CloseComponent();
        }

        private class TransactionRow
        {
            public DateTime Date { get; set; }
            public string InvoiceNo { get; set; } = string.Empty;
            public string PartyName { get; set; } = string.Empty;
            public string TransactionType { get; set; } = string.Empty;
            public decimal Amount { get; set; }
        }
    }
}
