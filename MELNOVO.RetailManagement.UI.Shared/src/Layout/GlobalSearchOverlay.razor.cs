/*
 * Provides a search overlay that matches a fixed list of app menu entries and, for queries of two
 * or more characters, also fetches matching sales invoices and customer parties from the API.
 * Every refresh, whether from startup, the overlay opening, typing, clearing or a filter change,
 * runs through LoadSearchResultsAsync. That method cancels any earlier run through the shared
 * _searchCts and waits 180 ms before building results, so fast typing only lets the last run
 * publish. Picking a result first raises OnClose and then navigates to the result's route.
 */
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

public partial class GlobalSearchOverlay : BaseComponent
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IAPIService ApiService { get; set; } = null!;

    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    private string _searchQuery = string.Empty;
    /// <summary>
    /// Filter values are compared with result Type strings: "All" passes everything, "Menu" keeps
    /// only menu entries, and "Sales" or "Customers" keep only the matching API results.
    /// </summary>
    private string _searchFilter = "All";
    private List<SearchResultItem> _searchResults = [];
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Holds the last Visible value so that a query reset only happens when the overlay goes from
    /// hidden to shown.
    /// </summary>
    private bool _prevVisible;

    protected override async Task OnInitializedAsync()
    {
        await LoadSearchResultsAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // If the parent re-renders while Visible stays true, this is skipped and the typed query
        // and chosen filter are kept.
        if (Visible && !_prevVisible)
        {
            _searchQuery = string.Empty;
            _searchFilter = "All";
            await LoadSearchResultsAsync();
        }
        _prevVisible = Visible;
    }

    private async Task CloseAsync()
    {
        await OnClose.InvokeAsync();
    }

    private async Task ClearSearch()
    {
        _searchQuery = string.Empty;
        await LoadSearchResultsAsync();
    }

    private async Task NavigateToResult(SearchResultItem result)
    {
        await CloseAsync();
        NavigationManager.NavigateTo(result.Route);
    }

    private async Task OnSearchInputChanged(ChangeEventArgs args)
    {
        _searchQuery = args.Value?.ToString() ?? string.Empty;
        await LoadSearchResultsAsync();
    }

    private void SetSearchFilter(string filter)
    {
        _searchFilter = filter;
        // The load is not awaited, so this handler returns at once; the load calls StateHasChanged
        // itself once results are ready.
        _ = LoadSearchResultsAsync();
    }

    private string GetSearchFilterClass(string filter)
        => _searchFilter == filter ? "mobile-filter-chip active" : "mobile-filter-chip";

    private async Task LoadSearchResultsAsync()
    {
        // Cancelling the previous source ends its pending delay, and a run already past the delay
        // is stopped by the IsCancellationRequested check before it can overwrite newer results.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
        _searchCts = new CancellationTokenSource();

        var token = _searchCts.Token;

        try
        {
            // Acts as a debounce: if another load starts within 180 ms, this delay throws
            // TaskCanceledException, which the empty catch below swallows.
            await Task.Delay(180, token);

            var query = _searchQuery.Trim();
            var results = BuildMenuResults(query);

            // Queries shorter than two characters after trimming never call the API; for example
            // "a" returns only matching menu entries.
            if (query.Length >= 2 && (_searchFilter == "All" || _searchFilter == "Sales"))
            {
                var encoded = Uri.EscapeDataString(query);
                var salesResponse = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<MELNOVO.RetailManagement.Domain.DTOs.PagedResult<List<GetSales>>>>($"api/sales/ViewSalesList?page=1&size=20&searchTerm={encoded}");
                if (salesResponse?.IsSuccess == true)
                {
                    // A missing Data or Items collapses to an empty list, so a successful but
                    // empty response adds nothing. A response that is not successful is ignored
                    // without any message.
                    results.AddRange(salesResponse.Data?.Items?.Select(x => new SearchResultItem(
                        x.InvoiceNo ?? "Invoice",
                        $"{x.Party?.Name ?? "Unknown customer"} - ₹{x.GrandTotal:N0}",
                        $"/sales?search={Uri.EscapeDataString(x.InvoiceNo ?? query)}",
                        "receipt_long",
                        "Sales")) ?? []);
                }
            }

            if (query.Length >= 2 && (_searchFilter == "All" || _searchFilter == "Customers"))
            {
                var encoded = Uri.EscapeDataString(query);
                var partyResponse = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<MELNOVO.RetailManagement.Domain.DTOs.PagedResult<List<MELNOVO.RetailManagement.Domain.DTOs.GetParty>>>>($"api/party/ViewPartiesList?page=1&size=20&type=0&searchTerm={encoded}");
                if (partyResponse?.IsSuccess == true)
                {
                    results.AddRange(partyResponse.Data?.Items?.Select(x => new SearchResultItem(
                        x.Name ?? "Customer",
                        x.Mobile ?? "Customer record",
                        $"/customers?search={Uri.EscapeDataString(x.Name ?? query)}",
                        "groups",
                        "Customers")) ?? []);
                }
            }

            // The API calls take no token, so a newer load may have started while they were
            // running; this check drops the stale results.
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Results are ordered as menu matches, then sales, then customers before the cap. With
            // 5 menu matches and 20 invoices, 19 invoices are kept and no customers appear.
            _searchResults = results.Take(24).ToList();
            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException)
        {
        }
    }

    private List<SearchResultItem> BuildMenuResults(string query)
    {
        var menuItems = new List<SearchResultItem>
        {
            new("Dashboard", "Main overview", "/", "dashboard", "Menu"),
            new("Sales", "All invoices and bills", "/sales", "receipt_long", "Menu"),
            new("New Tax Invoice", "Create a new sale invoice", "/sales/new?type=1", "post_add", "Menu"),
            new("New Proforma Invoice", "Create a proforma / estimate", "/sales/new?type=0", "description", "Menu"),
            new("New Credit Note", "Credit note or sales return", "/sales/new?type=2", "assignment_return", "Menu"),
            new("Payment In", "Record customer payment", "/sales/payment-in", "payments", "Menu"),
            new("Purchases", "All purchase bills", "/purchases", "shopping_cart", "Menu"),
            new("New Purchase Invoice", "Create a purchase bill", "/purchases/new?type=1", "note_add", "Menu"),
            new("New Purchase Order", "Create a purchase order", "/purchases/new?type=0", "description", "Menu"),
            new("New Purchase Return", "Return to supplier", "/purchases/new?type=2", "assignment_return", "Menu"),
            new("Payment Out", "Record supplier payment", "/purchases/payment-out", "payment", "Menu"),
            new("Products", "Inventory catalog", "/products", "inventory_2", "Menu"),
            new("Customers", "Parties and contacts", "/customers", "groups", "Menu"),
            new("Suppliers", "Supplier parties", "/customers", "local_shipping", "Menu"),
            new("Expenses", "Business expenses", "/expenses", "payments", "Menu"),
            new("Reports", "Business insights", "/reports", "insights", "Menu"),
            new("Manage Stores", "Store branches", "/stores", "store", "Menu"),
            new("Manage Users", "User accounts", "/admin/users", "manage_accounts", "Menu"),
            new("Manage Roles", "Permissions and roles", "/admin/roles", "admin_panel_settings", "Menu"),
            new("Settings", "Preferences and account", "/settings", "settings", "Menu"),
            new("Billing History", "Past invoices and payments", "/profile/billing", "receipt", "Menu"),
            new("Manage Subscription", "Plan and billing", "/subscription/upgrade", "workspace_premium", "Menu"),
            new("Help", "Contact support", "/help", "help", "Menu")
        };

        // A blank query keeps every entry that passes the filter; otherwise Title or Subtitle must
        // contain the query, ignoring case.
        return menuItems
            .Where(x => _searchFilter == "All" || x.Type == _searchFilter)
            .Where(x => string.IsNullOrWhiteSpace(query)
                || x.Title.Contains(query, StringComparison.OrdinalIgnoreCase)
                || x.Subtitle.Contains(query, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Type drives both the filter check in BuildMenuResults and which filter chip a result belongs
    /// to.
    /// </summary>
    private sealed record SearchResultItem(string Title, string Subtitle, string Route, string Icon, string Type);

    public override ValueTask DisposeAsync()
    {
        // Cancels any pending delayed load so it cannot publish results or re-render after the
        // component is gone.
        _searchCts?.Cancel();
        _searchCts?.Dispose();

        return ValueTask.CompletedTask;
    }
}
