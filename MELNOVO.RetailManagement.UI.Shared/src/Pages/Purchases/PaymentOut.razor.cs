/*
 * Lists confirmed purchase invoices that are unpaid or partly paid and records outgoing payments
 * against them, either one bill at a time through a payment form or in bulk for ticked rows.
 * Filter handlers for search text, payment status, period preset and custom dates update shared
 * fields and then call LoadBills. LoadBills rebuilds the query, filters the response on the
 * client, prunes the ticked ids and recomputes the summary totals. Selecting a bill fills the
 * shared payment model with the bill's id and outstanding amount and loads its history; saving
 * posts that model, then reloads the list, the history and the bill. The payment mode is read from
 * local storage at start and written back before each save.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

public partial class PaymentOut : BaseComponent
{
    [Inject]
    private IAPIService ApiService { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = null!;

    [SupplyParameterFromQuery(Name = "invoiceId")]
    [Parameter]
    public Guid? InvoiceId { get; set; }

    /// <summary>
    /// Bills shown in the table: the server's first page after the client-side eligibility and
    /// status filters. The summary totals and select-all work on this list.
    /// </summary>
    private List<GetPurchase> _bills = new();
    /// <summary>
    /// Ids of rows ticked for bulk payment. After every successful load, only ids still in _bills
    /// are kept.
    /// </summary>
    private HashSet<Guid> _selectedBillIds = new();
    /// <summary>
    /// Bill whose form and history are shown. After a successful payment it is replaced by a fresh
    /// copy from the server, so it can be a bill no longer in _bills.
    /// </summary>
    private GetPurchase? _selectedBill;
    private string _searchTerm = string.Empty;
    /// <summary>
    /// Preset key such as ThisMonth or Custom. Empty means no period, which makes
    /// SetDateRangeFromPeriod clear both dates.
    /// </summary>
    private string _selectedPeriod = string.Empty;
    private PaymentStatus? _selectedPaymentStatus;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private string? _dateFilterSummary;
    /// <summary>
    /// One-shot debounce timer for typing in the search box, replaced on every key press.
    /// </summary>
    private Timer? _searchTimer;
    private bool _isPaymentPopupOpen;

    private decimal _summaryTotalInvoiceValue;
    private decimal _summaryPaid;
    private decimal _summaryBalance;

    /// <summary>
    /// Shared by single and bulk payments. Bulk payments take only its PaymentMode; the single form
    /// uses all of it, with PurchaseId and Amount set in SelectBill.
    /// </summary>
    private AddNewPayment _paymentModel = new()
    {
        PaymentType = PaymentType.OUT,
        PaymentMode = PaymentMode.Cash,
        PaymentDate = DateTime.UtcNow,
        Amount = 0
    };

    private List<PurchasePaymentHistoryDTO> _paymentHistory = new();

    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        // The "out" key keeps this page's remembered mode apart; RecordPayment and
        // RecordBulkPaymentsAsync write the same key.
        _paymentModel.PaymentMode = await PaymentModeMemory.LoadAsync(LocalStorage, "out");
        UpdateDateFilterSummary();
        await LoadBills();

        // Runs after LoadBills but fetches the bill directly, so it works even when the bill is
        // not on the loaded page.
        if (InvoiceId.HasValue)
            await OpenBillFromQueryAsync(InvoiceId.Value);
    }

    private async Task OpenBillFromQueryAsync(Guid id)
    {
        var resp = await ApiService.GetAsync<ResponseModel<GetPurchase>>(
            $"api/purchase/ViewPurchaseDetail/{id}");
        if (resp?.IsSuccess != true || resp.Data == null)
        {
            ShowError(resp?.Message ?? "Bill not found");
            return;
        }

        var bill = resp.Data;
        // The deep link subtracts ReturnNoteTotal and clamps at zero, as the list rows do.
        // Example: total 1000, paid 600, returns 500 gives due 0, so the bill is reported as fully
        // paid.
        var due = DueOf(bill);

        // Repeats the document rules of the list filter in LoadBills, because this bill came
        // straight from the detail endpoint.
        if (bill.Status != StatusEnum.Confirmed || bill.PurchaseType != PurchaseTypeEnum.PurchaseInvoice)
        {
            ShowWarning($"{bill.InvoiceNo}: payments cannot be recorded on this document.");
            return;
        }
        if (due <= 0)
        {
            ShowInfo($"{bill.InvoiceNo} is already fully paid.");
            return;
        }

        await OpenPaymentPopup(bill);
    }

    private async Task LoadBills()
    {
        await RunBusy(async () =>
        {
            // Only the first page is requested.
            var queryParams = $"page=1";
            if (!string.IsNullOrEmpty(_searchTerm)) queryParams += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

            // Runs on every load, so preset ranges are recomputed from the current day. With no
            // period selected, any from/to dates are cleared here before the query is built.
            SetDateRangeFromPeriod();
            // Only the date part is sent, so the end-of-day ticks held in _toDate do not reach the
            // server.
            if (_fromDate.HasValue) queryParams += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";
            if (_toDate.HasValue) queryParams += $"&toDate={_toDate.Value:yyyy-MM-dd}";

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                $"api/purchase/ViewPurchaseList?{queryParams}");

            if (response?.IsSuccess == true && response.Data?.Items != null)
            {
                // Eligibility is applied on the client: confirmed purchase invoices that are
                // Unpaid or PartiallyPaid. The status filter narrows within these, so any other
                // status leaves the list empty.
                IEnumerable<GetPurchase> q = response.Data.Items
                    .Where(b => b.Status == StatusEnum.Confirmed && b.PurchaseType == PurchaseTypeEnum.PurchaseInvoice
                                && (b.PaymentStatus == PaymentStatus.Unpaid || b.PaymentStatus == PaymentStatus.PartiallyPaid));
                if (_selectedPaymentStatus.HasValue)
                    q = q.Where(b => b.PaymentStatus == _selectedPaymentStatus.Value);
                _bills = q.ToList();

                // Drops ticks for bills that left the list, so a bulk payment only targets bills
                // that are shown.
                _selectedBillIds.RemoveWhere(id => !_bills.Any(b => b.Id == id));
                CalculateSummary();
            }
            else
            {
                // CalculateSummary is not called on this path, so the summary fields keep their
                // earlier values.
                _bills = new List<GetPurchase>();
                _selectedBillIds.Clear();
                ShowError(response?.Message ?? "Failed to load bills");
            }
        });
    }

    private void SetDateRangeFromPeriod()
    {
        var today = BusinessClock.Today;
        // Each preset ends at the last tick of its final day. Example: on day 15 of a month,
        // ThisMonth runs from day 1 at midnight to day 15 at 23:59:59.9999999.
        switch (_selectedPeriod)
        {
            case "ThisMonth":
                _fromDate = new DateTime(today.Year, today.Month, 1);
                _toDate = today.AddDays(1).AddTicks(-1);
                break;
            case "LastMonth":
                // Only the month and year of this value are used, so the range is the whole
                // previous month, also across a year boundary.
                var lastMonth = today.AddMonths(-1);
                _fromDate = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                _toDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month))
                          .AddDays(1).AddTicks(-1);
                break;
            case "Last3Months":
                // The start is not aligned to a month: it is the same day number three months
                // back.
                _fromDate = today.AddMonths(-3);
                _toDate = today.AddDays(1).AddTicks(-1);
                break;
            case "ThisYear":
                _fromDate = new DateTime(today.Year, 1, 1);
                _toDate = today.AddDays(1).AddTicks(-1);
                break;
            case "LastYear":
                _fromDate = new DateTime(today.Year - 1, 1, 1);
                _toDate = new DateTime(today.Year - 1, 12, 31).AddDays(1).AddTicks(-1);
                break;
            case "Custom":
                // Custom keeps the dates the user chose and only fills a missing end. The start
                // defaults to 30 days back and the end to the end of today.
                if (!_fromDate.HasValue) _fromDate = today.AddDays(-30);
                if (!_toDate.HasValue) _toDate = today.AddDays(1).AddTicks(-1);
                break;
            default:
                _fromDate = null;
                _toDate = null;
                break;
        }
    }

    private void UpdateDateFilterSummary()
    {
        if (!string.IsNullOrEmpty(_selectedPeriod))
        {
            // With a period selected, the text follows the preset. Custom with neither date set
            // gives null, so no summary text is shown.
            _dateFilterSummary = _selectedPeriod switch
            {
                "ThisMonth" => "Showing current month",
                "LastMonth" => "Showing last month",
                "Last3Months" => "Showing last 3 months",
                "ThisYear" => "Showing current year",
                "LastYear" => "Showing last year",
                "Custom" when _fromDate.HasValue && _toDate.HasValue =>
                    $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}",
                "Custom" when _fromDate.HasValue => $"Showing from {_fromDate.Value:dd MMM yyyy}",
                "Custom" when _toDate.HasValue => $"Showing until {_toDate.Value:dd MMM yyyy}",
                _ => null
            };
        }
        else if (_fromDate.HasValue && _toDate.HasValue)
        {
            // Without a period, the text follows whichever dates are set.
            _dateFilterSummary = $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}";
        }
        else if (_fromDate.HasValue)
        {
            _dateFilterSummary = $"Showing from {_fromDate.Value:dd MMM yyyy}";
        }
        else if (_toDate.HasValue)
        {
            _dateFilterSummary = $"Showing until {_toDate.Value:dd MMM yyyy}";
        }
        else
        {
            _dateFilterSummary = "Showing all period";
        }
    }

    private bool HasActiveFilters()
    {
        // True when any of the five fields that ClearFilters resets differs from its cleared
        // value.
        return !string.IsNullOrEmpty(_searchTerm) ||
               _selectedPaymentStatus.HasValue ||
               !string.IsNullOrEmpty(_selectedPeriod) ||
               _fromDate.HasValue ||
               _toDate.HasValue;
    }

    private async Task ClearFilters()
    {
        _searchTerm = string.Empty;
        _selectedPaymentStatus = null;
        _selectedPeriod = string.Empty;
        _fromDate = null;
        _toDate = null;
        UpdateDateFilterSummary();
        // Ticks are dropped outright; the pruning in LoadBills alone would keep ticks on bills
        // that are still listed.
        _selectedBillIds.Clear();
        await LoadBills();
    }

    private void CalculateSummary()
    {
        // Totals cover the filtered list; the balance is what the bills still owe after their
        // return notes. Example: totals 1000 and 500 with 300 paid give a balance of 1200.
        _summaryTotalInvoiceValue = _bills.Sum(b => b.GrandTotal);
        _summaryPaid = _bills.Sum(b => b.PaidAmount);
        _summaryBalance = _bills.Sum(DueOf);
    }

    /// <summary>What is still owed on a bill: its total less what was paid and what returns took off, never below zero.</summary>
    private static decimal DueOf(GetPurchase bill) => Math.Max(0, bill.GrandTotal - bill.PaidAmount - bill.ReturnNoteTotal);

    private async Task OnBillRowClick(TableRowClickEventArgs<GetPurchase> args)
    {
        if (args?.Item == null) return;
        await SelectBill(args.Item);
    }

    private async Task SelectBill(GetPurchase bill)
    {
        _selectedBill = bill;
        _paymentModel.PurchaseId = bill.Id;
        // The amount defaults to the full balance, with a floor of 0.01. Example: a due of 250.50
        // gives 250.50; a bill whose returns cover the rest gives 0.01.
        _paymentModel.Amount = Math.Max(0.01m, DueOf(bill));
        // Awaited before the explicit re-render, so the form and its history change together.
        await LoadPaymentHistory(bill.Id);
        StateHasChanged();
    }

    private async Task LoadPaymentHistory(Guid purchaseId)
    {
        var response = await ApiService.GetAsync<ResponseModel<List<PurchasePaymentHistoryDTO>>>(
            $"api/purchase/ViewPaymentHistory/{purchaseId}");

        // Any failure leaves an empty history, with no error shown.
        if (response?.IsSuccess == true && response.Data != null)
            _paymentHistory = response.Data;
        else
            _paymentHistory = new List<PurchasePaymentHistoryDTO>();
    }

    private async Task RecordPayment()
    {
        if (_selectedBill == null) return;

        // A non-null text from the check becomes a low-balance prompt. Choosing "Go back" skips
        // both the save and the remembering of the mode.
        var warning = await CashBankWarning.CheckAsync(
            ApiService, _paymentModel.PaymentMode, _paymentModel.Amount, FormatAmount);
        if (warning != null)
        {
            var proceed = await DialogService.ShowMessageBox(
                "Low balance", warning, yesText: "Save anyway", cancelText: "Go back");
            if (proceed != true) return;
        }

        // The mode is remembered even if the post below fails.
        await PaymentModeMemory.SaveAsync(LocalStorage, "out", _paymentModel.PaymentMode);
        await RunBusy(async () =>
        {
            var response = await ApiService.PostAsync<ResponseModel<PurchasePaymentHistoryDTO>>(
                "api/purchase/AddPayment", _paymentModel);

            if (response?.IsSuccess == true)
            {
                ShowSuccess("Payment recorded successfully");
                // The list is reloaded first so the summary and ticks reflect the payment, then
                // the history. The bill itself is then re-fetched, because a fully paid bill drops
                // out of _bills.
                await LoadBills();
                await LoadPaymentHistory(_selectedBill!.Id);

                var refreshResponse = await ApiService.GetAsync<ResponseModel<GetPurchase>>(
                    $"api/purchase/ViewPurchaseDetail/{_selectedBill.Id}");
                if (refreshResponse?.IsSuccess == true && refreshResponse.Data != null)
                {
                    _selectedBill = refreshResponse.Data;
                    // Resets the next amount to the new balance. Once the bill is paid in full,
                    // this gives the 0.01 floor.
                    _paymentModel.Amount = Math.Max(0.01m, DueOf(_selectedBill));
                }
            }
            else
            {
                ShowError(response?.Message ?? "Failed to record payment");
            }
        });
    }

    private async Task OnPeriodChanged(string? value)
    {
        _selectedPeriod = value ?? string.Empty;
        // The summary text is computed before the load. For Custom it uses the dates as they
        // stand, before SetDateRangeFromPeriod fills any missing end.
        UpdateDateFilterSummary();
        await LoadBills();
    }

    private async Task OnFromDateChanged(DateTime? date)
    {
        _fromDate = date;
        UpdateDateFilterSummary();
        // Outside Custom, a date change only updates the summary text. The next load recomputes
        // both dates for a preset, or clears them when no period is chosen.
        if (_selectedPeriod == "Custom")
            await LoadBills();
    }

    private async Task OnToDateChanged(DateTime? date)
    {
        _toDate = date;
        UpdateDateFilterSummary();
        if (_selectedPeriod == "Custom")
            await LoadBills();
    }

    private async Task SetPaymentFilter(PaymentStatus? status)
    {
        _selectedPaymentStatus = status;
        // Clears the ticks and the open bill, since the new status can remove them from the list.
        _selectedBillIds.Clear();
        _selectedBill = null;
        await LoadBills();
    }

    private void OnSearchInputChanged(ChangeEventArgs args)
    {
        // Only stores the text; OnSearchChanged decides when to load.
        _searchTerm = args.Value?.ToString() ?? string.Empty;
    }

    private void OnSearchChanged(KeyboardEventArgs args)
    {
        // Enter cancels any pending debounce and loads at once through the component's dispatcher.
        if (args.Key == "Enter")
        {
            _searchTimer?.Dispose();
            _ = InvokeAsync(async () => await LoadBills());
            return;
        }

        // Each key press disposes the previous timer and starts one that fires once after 500 ms,
        // so the load runs only when typing pauses. The timer callback is not on the renderer's
        // context, hence InvokeAsync.
        _searchTimer?.Dispose();
        _searchTimer = new Timer(async _ => await InvokeAsync(async () => await LoadBills()),
            null, 500, Timeout.Infinite);
    }

    private bool IsBillSelected(Guid billId) => _selectedBillIds.Contains(billId);

    private void ToggleBillSelection(Guid billId, ChangeEventArgs args)
    {
        // Any value other than true, including null, unticks the bill.
        if (args.Value is bool isChecked && isChecked)
            _selectedBillIds.Add(billId);
        else
            _selectedBillIds.Remove(billId);
    }

    private bool AreAllBillsSelected()
    {
        // Only bills with a positive balance count. With none eligible, this returns false, so the
        // header box stays unchecked.
        var eligibleIds = _bills.Where(b => DueOf(b) > 0).Select(b => b.Id).ToList();
        return eligibleIds.Any() && eligibleIds.All(id => _selectedBillIds.Contains(id));
    }

    private void ToggleSelectAllBills(ChangeEventArgs args)
    {
        var isChecked = args.Value is bool value && value;
        // Ticks or unticks only the eligible bills and leaves any other ticks as they are.
        var eligibleIds = _bills.Where(b => DueOf(b) > 0).Select(b => b.Id).ToList();
        if (isChecked)
            foreach (var id in eligibleIds) _selectedBillIds.Add(id);
        else
            foreach (var id in eligibleIds) _selectedBillIds.Remove(id);
    }

    private async Task OpenPaymentPopup(GetPurchase bill)
    {
        await SelectBill(bill);
        // Set after SelectBill completes, so the popup opens with the amount and history already
        // loaded.
        _isPaymentPopupOpen = true;
    }

    private void ClosePaymentPopup()
    {
        _isPaymentPopupOpen = false;
    }

    private async Task OpenBulkPaymentDialog()
    {
        if (!_selectedBillIds.Any()) return;

        var selectedBills = _bills.Where(b => _selectedBillIds.Contains(b.Id)).ToList();
        if (!selectedBills.Any()) return;

        // The confirmation uses balances from the last load. Example: dues of 400 and 0 show 2
        // bills with a total of 400, though only one payment is posted.
        var totalOutstanding = selectedBills.Sum(DueOf);
        if (totalOutstanding <= 0)
        {
            ShowInfo("Selected bills are already fully paid.");
            return;
        }

        var confirmed = await DialogService.ShowMessageBox(
            "Bulk Payment",
            $"Record full payments for {selectedBills.Count} bills (total {FormatAmount(totalOutstanding)})?",
            yesText: "Confirm", cancelText: "Cancel");

        if (confirmed == true)
        {
            await RecordBulkPaymentsAsync(selectedBills);
        }
    }

    private async Task RecordBulkPaymentsAsync(List<GetPurchase> bills)
    {
        // Bulk payments use the mode currently selected on the single payment form.
        await PaymentModeMemory.SaveAsync(LocalStorage, "out", _paymentModel.PaymentMode);
        await RunBusy(async () =>
        {
            var errors = new List<string>();

            // Bills are posted one at a time, each for its full balance from the last load. A
            // failure is recorded and the loop carries on, so earlier payments stand.
            foreach (var bill in bills)
            {
                var due = DueOf(bill);
                if (due <= 0) continue;

                var paymentModel = new AddNewPayment
                {
                    PurchaseId = bill.Id,
                    Amount = due,
                    PaymentMode = _paymentModel.PaymentMode,
                    PaymentType = PaymentType.OUT,
                    PaymentDate = DateTime.UtcNow,
                    Note = "Bulk payment"
                };

                var response = await ApiService.PostAsync<ResponseModel<PurchasePaymentHistoryDTO>>(
                    "api/purchase/AddPayment", paymentModel);

                if (response?.IsSuccess != true)
                    errors.Add($"Bill {bill.InvoiceNo}: {response?.Message ?? "Failed to record payment"}");
            }

            // The list is reloaded once after all posts, whatever their outcome.
            await LoadBills();

            if (errors.Any())
            {
                // Shows at most three failures and counts the rest. Example: five failures show
                // three lines and "+ 2 more".
                ShowError("Some payments failed:\n" + string.Join("\n", errors.Take(3)) +
                          (errors.Count > 3 ? $"\n+ {errors.Count - 3} more" : string.Empty));
            }
            else
            {
                ShowSuccess("Bulk payments recorded successfully");
            }
            // Ticks are cleared in both outcomes, including those of bills whose payment failed.
            _selectedBillIds.Clear();
        });
    }

    private async Task OpenFilterDialog()
    {
        // Reuses the date filter dialog from the Sales pages, seeded with the current period and
        // dates.
        var parameters = new DialogParameters<Sales.FilterDialog>
        {
            { x => x.SelectedPeriod, _selectedPeriod },
            { x => x.FromDate, _fromDate },
            { x => x.ToDate, _toDate }
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, CloseOnEscapeKey = true };

        var dialog = await DialogService.ShowAsync<Sales.FilterDialog>("Date range & presets", parameters, options);
        var result = await dialog.Result;

        // Filters change only when the dialog closes with a FilterDialogResult; a cancel or any
        // other data leaves them as they are.
        if (result != null && !result.Canceled && result.Data is Sales.FilterDialog.FilterDialogResult filterResult)
        {
            _selectedPeriod = filterResult.SelectedPeriod ?? string.Empty;
            _fromDate = filterResult.FromDate;
            _toDate = filterResult.ToDate;
            UpdateDateFilterSummary();
            await LoadBills();
        }
    }

    private void NavigateToNewPurchase()
    {
        Navigation.NavigateTo("/purchases/new");
    }
}
