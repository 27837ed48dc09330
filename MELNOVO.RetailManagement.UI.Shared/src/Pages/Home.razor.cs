/*
 * Drives the home dashboard. On start it loads store settings, shows any cached dashboard snapshot
 * at once, then refreshes all dashboard data from the API and writes the result back to the cache.
 * Without a cache the refresh runs under a busy spinner; with one it runs quietly and re-renders
 * at the end. The private fields hold the shared state: each loader fills its own fields, and
 * recent sales are derived from the dashboard sales list once every loader has finished. The
 * remaining helpers map user actions to routes and map sale or stock states to labels and badge
 * CSS classes.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages
{
    [Authorize]
    [Route("/")]
    public partial class Home : BaseComponent
    {
        [Inject]
        private IDashboardCacheService DashboardCache { get; set; } = default!;

        [Inject]
        private IFormFactor FormFactor { get; set; } = default!;

        private string factor => FormFactor.GetFormFactor();
        private string platform => FormFactor.GetPlatform();

        private SalesSummary _salesSummary = new();
        private List<GetSales> _recentSales = [];
        private List<GetSales> _dashboardSales = [];
        private List<GetPurchase> _dashboardPurchases = [];
        private List<LowStockAlert> _lowStockAlerts = [];
        /// <summary>
        /// Chart readiness flag. It is set true as soon as a cached snapshot is applied, and it is
        /// false only while a spinner-driven load is running.
        /// </summary>
        private bool _chartDataReady;
        private int _customerCount;
        private CashBankBalance? _cashBank;
        private decimal? _fyOperatingExpenses;

        protected override async Task OnInitializedAsync()
        {
            // Store settings are awaited before anything else, so they are in place before cached
            // or fresh data is applied.
            await LoadStoreSettingsAsync(ApiService);
            var cached = await DashboardCache.GetCachedAsync();
            var hadCache = cached is not null;
            if (cached is not null)
            {
                ApplyCachedSnapshot(cached);
                _chartDataReady = true;
                // Requests a render of the cached values so they show while the slower network
                // refresh below runs.
                StateHasChanged();
            }

            // A cache hit picks the quiet refresh, which keeps the cached data on screen. A miss
            // shows the busy spinner, because there is nothing to display yet.
            if (hadCache)
            {
                await LoadDashboardDataAsync(false);
            }
            else
            {
                await LoadDashboardDataAsync(true);
            }
        }

        /// <summary>
        /// Null collections in the snapshot become empty lists, so the markup can always enumerate
        /// them.
        /// </summary>
        private void ApplyCachedSnapshot(DashboardSnapshot snapshot)
        {
            _salesSummary = snapshot.SalesSummary ?? new SalesSummary();
            _dashboardSales = snapshot.DashboardSales ?? [];
            _dashboardPurchases = snapshot.DashboardPurchases ?? [];
            _lowStockAlerts = snapshot.LowStockAlerts ?? [];
            _customerCount = snapshot.CustomerCount;
            _cashBank = snapshot.CashBank;
            _fyOperatingExpenses = snapshot.FyOperatingExpenses;
            // This must run after _dashboardSales is assigned above, because the fallback derives
            // recent sales from that list.
            _recentSales = snapshot.RecentSales is { Count: > 0 }
                ? snapshot.RecentSales
                : DeriveRecentSalesFromDashboard();
        }

        /// <summary>
        /// Takes the five newest sales by activity date. A missing date sorts as DateTime.MinValue,
        /// so that sale lands last. With 7 sales the 5 newest are kept; with 3, all 3 are kept.
        /// </summary>
        private List<GetSales> DeriveRecentSalesFromDashboard() =>
            [.. _dashboardSales
                .OrderByDescending(s => GetSaleActivityDate(s) ?? DateTime.MinValue)
                .Take(5)];

        private async Task LoadDashboardDataAsync(bool showBusySpinner)
        {
            if (showBusySpinner)
            {
                // The chart flag is cleared inside the busy wrapper and set again only after the
                // load has finished.
                await RunBusy(async () =>
                {
                    _chartDataReady = false;
                    await LoadDashboardCoreAsync();
                    _chartDataReady = true;
                });
            }
            else
            {
                await LoadDashboardCoreAsync();
            }

            // Runs in both modes, so the cache always reflects the latest load, including lists
            // emptied by failed calls.
            await PersistDashboardSnapshotAsync();

            // Only the quiet refresh asks for a render here.
            if (!showBusySpinner)
            {
                StateHasChanged();
            }
        }

        private async Task LoadDashboardCoreAsync()
        {
            // The loaders run in parallel, and each writes different fields, so their results do
            // not overwrite one another.
            await Task.WhenAll(
                LoadSalesSummary(),
                LoadSalesListForDashboardAsync(),
                LoadPurchasesForDashboardAsync(),
                LoadLowStockAlerts(),
                LoadCustomerCount(),
                LoadAccountingCardsAsync());
            // Must follow WhenAll because it reads _dashboardSales. It always replaces recent
            // sales, including any that came from the cache.
            ApplyRecentSalesFromDashboard();
        }

        /// <summary>
        /// Captures the current field values as one snapshot for the next visit.
        /// </summary>
        private async Task PersistDashboardSnapshotAsync()
        {
            var snapshot = new DashboardSnapshot
            {
                SalesSummary = _salesSummary,
                RecentSales = _recentSales,
                DashboardSales = _dashboardSales,
                DashboardPurchases = _dashboardPurchases,
                LowStockAlerts = _lowStockAlerts,
                CustomerCount = _customerCount,
                CashBank = _cashBank,
                FyOperatingExpenses = _fyOperatingExpenses
            };
            await DashboardCache.SetCachedAsync(snapshot);
        }

        private async Task LoadSalesListForDashboardAsync()
        {
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>("api/sales/ViewSalesList");
            // On failure or a null response the list becomes empty. Summary, low stock and
            // customer count instead keep their previous values.
            _dashboardSales = response?.IsSuccess == true
                ? response.Data?.Items ?? []
                : [];
        }

        private async Task LoadPurchasesForDashboardAsync()
        {
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>("api/purchase/ViewPurchaseList");
            _dashboardPurchases = response?.IsSuccess == true
                ? response.Data?.Items ?? []
                : [];
        }

        /// <summary>
        /// An InvoiceDate equal to default(DateTime) counts as unset, so CreatedDate is used
        /// instead.
        /// </summary>
        private static DateTime? GetSaleActivityDate(GetSales s) =>
            s.InvoiceDate != default ? s.InvoiceDate : s.CreatedDate;

        private void ApplyRecentSalesFromDashboard()
        {
            _recentSales = DeriveRecentSalesFromDashboard();
        }

        private async Task LoadSalesSummary()
        {
            var response = await ApiService.GetAsync<ResponseModel<SalesSummary>>("api/sales/ViewSalesSummary");
            // On failure the previous value stays, which may be the one from the cache.
            if (response?.IsSuccess == true && response.Data is not null)
            {
                _salesSummary = response.Data;
            }
        }

        private async Task LoadLowStockAlerts()
        {
            // The threshold is fixed at 10 in the query string.
            var response = await ApiService.GetAsync<ResponseModel<List<LowStockAlert>>>("api/products/ViewLowStockAlerts?threshold=10");
            if (response?.IsSuccess == true && response.Data != null)
            {
                _lowStockAlerts = response.Data;
            }
        }

        // Cash + bank and this-FY operating expenses. Silent fail: on an error
        // or without the accounting report permission the cards stay hidden.
        private async Task LoadAccountingCardsAsync()
        {
            try
            {
                var auth = await AuthState.GetAuthenticationStateAsync();
                if (!(await AuthorizationService.AuthorizeAsync(auth.User,
                        "ReportsFeature.AccountingReport")).Succeeded)
                {
                    _cashBank = null;
                    _fyOperatingExpenses = null;
                    return;
                }

                // The profit and loss range runs from the current financial-year start to today,
                // both formatted as yyyy-MM-dd.
                var from = FinancialYear.CurrentStart.ToString("yyyy-MM-dd");
                var to = BusinessClock.Today.ToString("yyyy-MM-dd");
                // The two report calls run one after the other inside the same try. An exception
                // in either clears both cards.
                var cash = await ApiService.GetAsync<ResponseModel<CashBankBalance>>(
                    "api/accountingreport/ViewCashBankBalance");
                var pl = await ApiService.GetAsync<ResponseModel<ProfitAndLossReport>>(
                    $"api/accountingreport/ViewProfitAndLoss?fromDate={from}&toDate={to}");
                _cashBank = cash?.IsSuccess == true ? cash.Data : null;
                // A null response, failure or missing data gives null, which hides the card.
                _fyOperatingExpenses = pl?.IsSuccess == true && pl.Data is not null
                    ? pl.Data.OperatingExpenses : null;
            }
            catch
            {
                _cashBank = null;
                _fyOperatingExpenses = null;
            }
        }

        private async Task LoadCustomerCount()
        {
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>("api/party/ViewPartiesList?type=0");
            if (response?.IsSuccess == true && response.Data is not null)
            {
                // TotalCount from the paged result is used, not the length of the returned page.
                _customerCount = response.Data.TotalCount;
            }
        }

        private void NavigateToSales()
        {
            Navigation.NavigateTo("/sales");
        }

        private void NavigateToNewSale()
        {
            Navigation.NavigateTo("/sales/new");
        }

        private void NavigateToNewProduct()
        {
            Navigation.NavigateTo("/products/new");
        }

        private void NavigateToNewCustomer()
        {
            Navigation.NavigateTo("/customers");
        }

        private void NavigateToProduct(Guid productId)
        {
            Navigation.NavigateTo("/products");
        }

        private void NavigateToLowStockProducts()
        {
            Navigation.NavigateTo("/products?lowStock=true");
        }

        private void NavigateToAddProduct()
        {
            Navigation.NavigateTo("/products/new");
        }

        private void NavigateToNewPurchase()
        {
            Navigation.NavigateTo("/purchases/new?type=1");
        }

        private void NavigateToCustomers()
        {
            Navigation.NavigateTo("/customers");
        }

        private void NavigateToProducts()
        {
            Navigation.NavigateTo("/products");
        }

        private void NavigateToPurchases()
        {
            Navigation.NavigateTo("/purchases");
        }

        private void NavigateToExpenses()
        {
            Navigation.NavigateTo("/expenses");
        }

        private void NavigateToPaymentIn()
        {
            Navigation.NavigateTo("/sales/payment-in");
        }

        private async Task OpenMoreMenuAsync()
        {
            await MobileNavService.OpenMoreMenuAsync();
        }

        /// <summary>
        /// A cancelled sale reads "Voided" whatever its payment state. Credit notes use refund
        /// wording, so a partially paid credit note reads "Part. Refund", while a partially paid
        /// ordinary sale reads "Partial".
        /// </summary>
        private static string GetPaymentStatusText(GetSales s)
        {
            if (s.Status == StatusEnum.Cancelled)
            {
                return "Voided";
            }

            if (s.SalesType == SalesTypeEnum.CreditNote)
            {
                return s.PaymentStatus switch
                {
                    Domain.PaymentStatus.PartiallyPaid => "Part. Refund",
                    Domain.PaymentStatus.FullyPaid => "Refunded",
                    _ => "Pending Refund"
                };
            }

            return s.PaymentStatus switch
            {
                Domain.PaymentStatus.PartiallyPaid => "Partial",
                Domain.PaymentStatus.FullyPaid => "Paid",
                _ => "Unpaid"
            };
        }

        /// <summary>
        /// Unlike the status text, the badge colour does not tell credit notes apart. A fully paid
        /// credit note gets the same success class as a paid sale.
        /// </summary>
        private static string GetPaymentBadgeClass(GetSales s)
        {
            if (s.Status == StatusEnum.Cancelled)
            {
                return "badge text-bg-secondary";
            }

            return s.PaymentStatus switch
            {
                Domain.PaymentStatus.PartiallyPaid => "badge text-bg-warning",
                Domain.PaymentStatus.FullyPaid => "badge text-bg-success",
                _ => "badge text-bg-danger"
            };
        }

        /// <summary>
        /// Alert levels are matched by exact string. Any other text, including a difference in
        /// case, falls back to the info badge.
        /// </summary>
        private static string GetAlertBadgeClass(string alertLevel) => alertLevel switch
        {
            "Out of Stock" => "badge text-bg-danger",
            "Critical" => "badge text-bg-warning",
            _ => "badge text-bg-info"
        };
    }
}
