/*
 * Lists sales as a table of date, invoice number, party and amount, or shows an empty-state panel
 * when there are none. On initialization it loads store settings through the base component, then
 * fetches the sales list inside RunBusy. BuildContent reads IsBusy and the _sales field to decide
 * what to draw. The header and row builders share AddCell, which spends three render sequence
 * numbers per cell.
 */
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Finance.Reports
{
    public class SalesReport : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = null!;

        /// <summary>
        /// Null until the first fetch completes; after LoadSales it is never null, because a
        /// missing response falls back to an empty result.
        /// </summary>
        private PagedResult<List<GetSales>>? _sales;

        protected override async Task OnInitializedAsync()
        {
            // Store settings are awaited before the sales fetch, so the two requests run one after
            // the other.
            await LoadStoreSettingsAsync(ApiService);
            await LoadSales();
        }
        private async Task LoadSales()
        {
            await RunBusy(async () =>
            {
              var _data=await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                    "api/sales/ViewSalesList");
                // A null response or null Data becomes an empty item list, which sends
                // BuildContent to the empty-state branch instead of the table.
                _sales =  _data?.Data ?? new PagedResult<List<GetSales>>{

                Items=new List<GetSales>()
                };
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
            // There is no return after the progress bar: while loading, _sales is still null, so
            // the bar appears above the empty-state panel until data arrives.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(4);
                builder.AddComponentParameter(5, "Color", Color.Primary);
                builder.AddComponentParameter(6, "Indeterminate", true);
                builder.AddComponentParameter(7, "Class", "my-2");
                builder.CloseComponent();
            }

            var items = _sales?.Items;
            // Both a null list and an empty list fall through to the empty-state panel below.
            if (items != null && items.Count > 0)
            {
                builder.OpenComponent<MudTable<GetSales>>(8);
                builder.AddComponentParameter(9, "Items", items);
                builder.AddComponentParameter(10, "Hover", true);
                builder.AddComponentParameter(11, "HeaderContent", (RenderFragment)BuildHeader);
                // Sequence 27 sits between the header cells, which use 12 to 26, and the row
                // cells, which start at 28.
                builder.AddComponentParameter(27, "RowTemplate", (RenderFragment<GetSales>)BuildRow);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudPaper>(43);
            builder.AddComponentParameter(44, "Class", "d-flex flex-column align-center justify-center py-6");
            builder.AddComponentParameter(45, "Elevation", 0);
            builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIcon>(47);
                content.AddComponentParameter(48, "Icon",
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>");
                content.AddComponentParameter(49, "Color", Color.Error);
                content.AddComponentParameter(50, "Size", Size.Large);
                content.AddComponentParameter(51, "Class", "mb-2");
                content.CloseComponent();

                content.OpenComponent<MudText>(53);
                content.AddComponentParameter(54, "Typo", Typo.h6);
                content.AddComponentParameter(55, "ChildContent",
                    (RenderFragment)(text => text.AddContent(56, "No Transaction Found")));
                content.CloseComponent();

                content.OpenComponent<MudText>(58);
                content.AddComponentParameter(59, "Typo", Typo.caption);
                content.AddComponentParameter(60, "Class", "mud-text-secondary");
                content.AddComponentParameter(61, "ChildContent",
                    (RenderFragment)(text => text.AddContent(62, "We could not find any transactions.")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private static void BuildHeader(RenderTreeBuilder builder)
        {
            // Starting sequences step by four because AddCell consumes three numbers per cell; for
            // example, the Amount header uses 24, 25 and 26.
            AddCell<MudTh>(builder, 12, "Date");
            AddCell<MudTh>(builder, 16, "Invoice no");
            AddCell<MudTh>(builder, 20, "Party");
            AddCell<MudTh>(builder, 24, "Amount");
        }

        private RenderFragment BuildRow(GetSales row) => builder =>
        {
            // A missing date or party shows as a dash, and the slash in the format pattern is
            // replaced by the current culture's date separator; InvoiceNo is rendered as given.
            AddCell<MudTd>(builder, 28, row.DisplayDate?.ToString("dd/MM/yyyy") ?? "-");
            AddCell<MudTd>(builder, 32, row.InvoiceNo);
            AddCell<MudTd>(builder, 36, row.Party?.Name ?? "-");
            // The amount text comes from FormatAmount in the base component; this last cell uses
            // sequences 40 to 42, leaving 43 free for the empty-state panel.
            AddCell<MudTd>(builder, 40, FormatAmount(row.GrandTotal));
        };

        /// <summary>
        /// Opens a cell component at sequence, sets its ChildContent parameter at sequence + 1 and
        /// writes content at sequence + 2, so callers must leave those two following numbers
        /// unused.
        /// </summary>
        private static void AddCell<TCell>(RenderTreeBuilder builder, int sequence, object? content)
            where TCell : IComponent
        {
            builder.OpenComponent<TCell>(sequence);
            builder.AddComponentParameter(sequence + 1, "ChildContent",
                (RenderFragment)(cell => cell.AddContent(sequence + 2, content)));
            builder.CloseComponent();
        }
    }
}
