/*
 * Code-behind for a party statement page: the user types to search for a party, picks one, sets a
 * date range and loads that party's statement from the API. Each keystroke clears the current
 * selection and restarts a one-shot 350 ms timer, so the search runs only once typing pauses.
 * Choosing or clearing a party drops any loaded statement, so a statement is never shown under the
 * wrong party. DownloadQuery is built from the loaded statement.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Timer = System.Timers.Timer;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports;

public partial class PartyStatement : BaseComponent, IDisposable
{
    [Inject] private IAPIService ApiService { get; set; } = null!;

    /// <summary>
    /// Defaults to the first day of the current month by BusinessClock.
    /// </summary>
    private DateTime? _fromDate = new(BusinessClock.Today.Year, BusinessClock.Today.Month, 1);
    private DateTime? _toDate = BusinessClock.Today;
    [Parameter] public string CurrencyCode { get; set; } = "INR";
    private bool _showPartyDropdown;
    private string _partySearch = string.Empty;
    private List<GetParty> _partyResults = [];
    private GetParty? _selectedParty;
    private MELNOVO.RetailManagement.Domain.DTOs.PartyStatement? _statement;
    private Timer? _searchTimer;

    protected override Task OnInitializedAsync() => Task.CompletedTask;

    private void OnPartySearchInput(ChangeEventArgs e)
    {
        _partySearch = e.Value?.ToString() ?? string.Empty;
        _showPartyDropdown = false;
        _partyResults.Clear();
        _selectedParty = null;
        _searchTimer?.Dispose();
        // Under two characters no search runs, and the timer disposed just above means any pending
        // search is dropped too.
        if (_partySearch.Length < 2) return;
        _searchTimer = new Timer(350);
        // Elapsed runs off the render thread, so InvokeAsync hands the work back to the component
        // before the UI is touched. It reads _partySearch when the timer fires, so it searches the
        // latest text.
        _searchTimer.Elapsed += async (_, _) =>
        {
            _searchTimer?.Dispose();
            await InvokeAsync(async () =>
            {
                await SearchPartiesAsync(_partySearch);
                StateHasChanged();
            });
        };
        _searchTimer.AutoReset = false;
        _searchTimer.Start();
    }

    private async Task SearchPartiesAsync(string term)
    {
        var result = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>($"api/party/ViewPartiesList?page=1&size=20&search={Uri.EscapeDataString(term)}");
        // On failure the list stays empty and the dropdown stays hidden.
        if (result?.IsSuccess == true && result.Data?.Items != null)
        {
            _partyResults = result.Data.Items.ToList();
            _showPartyDropdown = _partyResults.Any();
        }
    }

    private void SelectParty(GetParty party)
    {
        _selectedParty = party;
        _partySearch = party.Name;
        _showPartyDropdown = false;
        _partyResults.Clear();
        _statement = null;
    }

    private void ClearParty()
    {
        _selectedParty = null;
        _partySearch = string.Empty;
        _statement = null;
    }

    private void OnFromDateChanged(ChangeEventArgs e)
    {
        // Input that does not parse keeps the previous date.
        if (DateTime.TryParse(e.Value?.ToString(), out var d)) _fromDate = d;
    }

    private void OnToDateChanged(ChangeEventArgs e)
    {
        if (DateTime.TryParse(e.Value?.ToString(), out var d)) _toDate = d;
    }

    private async Task LoadStatement()
    {
        if (_selectedParty == null) return;
        await RunBusy(async () =>
        {
            // A null from date falls back to January 1 of the current year, not to the month start
            // used at load.
            var from = _fromDate ?? new DateTime(BusinessClock.Today.Year, 1, 1);
            var to = _toDate ?? BusinessClock.Today;
            var query = $"api/party/ViewPartyStatement/{_selectedParty.Id}?fromDate={from:yyyy-MM-dd}&toDate={to:yyyy-MM-dd}";
            var response = await ApiService.GetAsync<ResponseModel<MELNOVO.RetailManagement.Domain.DTOs.PartyStatement>>(query);
            if (response?.IsSuccess == true)
            {
                _statement = response.Data;
            }
            else
            {
                // Shows the API's message if there is one, otherwise the fixed text.
                ShowError(response?.Message ?? "Failed to load party statement", 2500);
            }
        });
    }

    private static string FormatDateInput(DateTime? d)
    {
        if (!d.HasValue) return string.Empty;
        return d.Value.ToString("yyyy-MM-dd");
    }
    /// <summary>
    /// Uses the statement's own party and dates, not the current inputs, so the download matches
    /// what is on screen even after the inputs change.
    /// </summary>
    private string DownloadQuery => _statement is null
        ? string.Empty
        : $"partyId={_statement.PartyId}&fromDate={_statement.FromDate:yyyy-MM-dd}&toDate={_statement.ToDate:yyyy-MM-dd}";
    public void Dispose()
    {
        // Stops a pending search from firing after the component is gone.
        _searchTimer?.Dispose();
    }
}
