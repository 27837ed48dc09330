/*
 * Fetches the purchase list and shows it as a table of date, bill number, party and amount.
 * Startup awaits LoadStoreSettingsAsync and then LoadPurchases. LoadPurchases keeps the response's
 * page in _purchases, or an empty page when the response or its Data is null. BuildContent reads
 * _purchases on each render. It draws a progress bar while IsBusy is true, then either the table
 * or an empty-state panel, adding cells through AddCell two sequence numbers at a time.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Finance.Reports
{
    public class PurchaseReport : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = null!;

        /// <summary>
        /// Null until LoadPurchases completes. After that it is never null, because missing Data is
        /// replaced by an empty page.
        /// </summary>
        private PagedResult<List<GetPurchase>>? _purchases;

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadPurchases();
        }

        private async Task LoadPurchases()
        {
            await RunBusy(async () =>
            {
                var result = await ApiService.GetAsync<ResponseModel<Domain.DTOs.PagedResult<List<GetPurchase>>>>("api/purchase/ViewPurchaseList");
                // The substitute page has an empty Items list, so rendering takes the empty-state
                // branch rather than failing on null.
                _purchases = result?.Data ?? new PagedResult<List<GetPurchase>> { Items = new List<GetPurchase>() };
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
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(0);
                builder.AddComponentParameter(1, "Color", Color.Primary);
                builder.AddComponentParameter(2, "Indeterminate", true);
                builder.AddComponentParameter(3, "Class", "my-2");
                builder.CloseComponent();
            }

            // The pattern fails for a null _purchases, null Items or a Count of zero, and all
            // three show the empty panel. On success it binds the list to items.
            if (_purchases?.Items is { Count: > 0 } items)
            {
                builder.OpenComponent<MudTable<GetPurchase>>(4);
                builder.AddComponentParameter(5, "Items", items);
                builder.AddComponentParameter(6, "Hover", true);
                builder.AddComponentParameter(7, "HeaderContent", (RenderFragment)BuildHeader);
                // Rows are the GetPurchase objects themselves, not mapped into a separate row
                // type.
                builder.AddComponentParameter(8, "RowTemplate", (RenderFragment<GetPurchase>)(row => rowBuilder => BuildRow(rowBuilder, row)));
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
            AddCell<MudTh>(builder, 0, "Date");
            AddCell<MudTh>(builder, 2, "Bill no");
            AddCell<MudTh>(builder, 4, "Party");
            AddCell<MudTh>(builder, 6, "Amount");
        }

        private void BuildRow(RenderTreeBuilder builder, GetPurchase row)
        {
            // An undated purchase prints "-" here rather than falling back to today's date, and a
            // missing party also prints "-".
            AddCell<MudTd>(builder, 0, row.DisplayDate?.ToString("dd/MM/yyyy") ?? "-");
            AddCell<MudTd>(builder, 2, row.InvoiceNo);
            AddCell<MudTd>(builder, 4, row.Party?.Name ?? "-");
            AddCell<MudTd>(builder, 6, FormatAmount(row.GrandTotal));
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
        /// Each cell takes two sequence numbers: the component at sequence and its ChildContent at
        /// sequence + 1. That is why header and row calls pass 0, 2, 4, 6.
        /// </summary>
        private static void AddCell<TCell>(RenderTreeBuilder builder, int sequence, object? value) where TCell : IComponent
        {
            builder.OpenComponent<TCell>(sequence);
            builder.AddComponentParameter(sequence + 1, "ChildContent", (RenderFragment)(content => content.AddContent(0, value)));
            builder.CloseComponent();
        }
    }
}
