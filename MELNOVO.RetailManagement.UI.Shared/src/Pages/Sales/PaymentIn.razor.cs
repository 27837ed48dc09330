/*
 * Lists confirmed tax invoices and credit notes that are still unpaid or partly paid, and records
 * money received against invoices or refunds paid out on credit notes, either one at a time in a
 * popup form or as full payments in bulk. Startup loads store settings, restores the last payment
 * mode from local storage, builds the date summary, fetches every page of the sales list, and then
 * opens the popup for an invoice id given in the query string. Search text, type tabs and date
 * presets all end in LoadInvoices, which rebuilds _invoices, trims the bulk selection to rows
 * still listed and recomputes the summary cards. The markup is built by hand in BuildRenderTree,
 * split into Render methods that all read the same private fields.
 */
using System.Linq.Expressions;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
	/// <summary>
	/// The first attribute requires a signed-in user; the second also requires the named policy
	/// before the page renders.
	/// </summary>
	[Microsoft.AspNetCore.Authorization.Authorize]
	[Microsoft.AspNetCore.Authorization.Authorize(Policy = "SalesFeature.View")]
	[Route("/sales/payment-in")]
	public class PaymentIn : BaseComponent
	{
		[Inject] private IAPIService ApiService { get; set; } = default!;
		[Inject] private IDialogService DialogService { get; set; } = default!;
		[Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;

		/// <summary>
		/// Bound from the invoiceId query value; when present, OnInitializedAsync opens the payment
		/// popup for that document after the list has loaded.
		/// </summary>
		[SupplyParameterFromQuery(Name = "invoiceId")]
		[Parameter]
		public Guid? InvoiceId { get; set; }

		/// <summary>
		/// Rows shown both as mobile cards and as the desktop table; LoadInvoices fills it only
		/// with confirmed, unpaid or partially paid tax invoices and credit notes.
		/// </summary>
		private List<GetSales> _invoices = new();
		/// <summary>
		/// Ids ticked for bulk payment; an id survives a reload only while that document is still
		/// in _invoices.
		/// </summary>
		private HashSet<Guid> _selectedInvoiceIds = new();
		private string _searchTerm = string.Empty;
		/// <summary>
		/// One of the literal strings "all", "invoice" or "cn", compared directly in LoadInvoices,
		/// the header, the summary cards, the table and the empty state.
		/// </summary>
		private string _typeFilter = "all";
		/// <summary>
		/// Empty means no preset; SetDateRangeFromPeriod rewrites _fromDate and _toDate from this
		/// value on every load.
		/// </summary>
		private string _selectedPeriod = string.Empty;
		/// <summary>
		/// Document whose popup is open; RenderPaymentPopup and RecordPayment read it, and it is
		/// set back to null when the type or payment filter changes.
		/// </summary>
		private GetSales _selectedInvoice;
		/// <summary>
		/// Set by SetPaymentFilter and cleared by ClearFilters; it counts toward HasActiveFilters.
		/// </summary>
		private PaymentStatus? _selectedPaymentStatus;
		/// <summary>
		/// Local date bounds; presets set _toDate to the last tick of its day, but only the day
		/// part is sent to the server.
		/// </summary>
		private DateTime? _fromDate;
		private DateTime? _toDate;
		/// <summary>
		/// Text shown in the toolbar; null or blank hides the element.
		/// </summary>
		private string _dateFilterSummary;
		/// <summary>
		/// One-shot debounce timer for search keystrokes, replaced on every key press.
		/// </summary>
		private Timer _searchTimer;

		/// <summary>
		/// Single form model shared by every popup; SelectInvoice rewrites SalesId, Amount and
		/// PaymentType for each chosen document, while PaymentMode, PaymentDate and Note carry over
		/// from one document to the next.
		/// </summary>
		private AddNewSalesPayment _paymentModel = new()
		{
			PaymentType = PaymentType.IN,
			PaymentMode = PaymentMode.Cash,
			PaymentDate = DateTime.UtcNow,
			Amount = 0
		};

		/// <summary>
		/// History rows for the selected document; an empty list hides the history section of the
		/// popup.
		/// </summary>
		private List<SalesPaymentHistoryDTO> _paymentHistory = new();
		private bool _isPaymentPopupOpen;
		/// <summary>
		/// Totals for the summary cards, computed only from rows currently in _invoices.
		/// </summary>
		private decimal _summaryTotalInvoiceValue;
		private decimal _summaryReceived;
		private decimal _summaryBalance;

		/// <summary>
		/// Order matters: the saved payment mode is restored before any payment can be posted, and
		/// the list is loaded before the query invoice opens, so the popup appears over a populated
		/// page.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			await LoadStoreSettingsAsync(ApiService);
			// The "in" key is the same one RecordPayment and RecordBulkPaymentsAsync save under;
			// Cash is used when nothing is stored.
			_paymentModel.PaymentMode = await PaymentModeMemory.LoadAsync(LocalStorage, "in", PaymentMode.Cash);
			UpdateDateFilterSummary();
			await LoadInvoices();
			if (InvoiceId.HasValue)
			{
				await OpenInvoiceFromQueryAsync(InvoiceId.Value);
			}
		}

		/// <summary>
		/// Fetches the document by id instead of searching _invoices, so the link works whatever
		/// filters are active. It refuses documents that are not confirmed, whose SalesType is the
		/// enum's default value, or that have nothing left to settle, and shows a toast in each
		/// case.
		/// </summary>
		private async Task OpenInvoiceFromQueryAsync(Guid id)
		{
			var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{id}");
			if (response?.IsSuccess != true || response.Data == null)
			{
				ShowError(response?.Message ?? "Invoice not found", 2500);
				return;
			}

			var invoice = response.Data;
			// Credit note: GrandTotal − AdjustedToBalance − PaidAmount; invoice: GrandTotal −
			// PaidAmount − ReturnNoteTotal, each floored at zero. Example: an invoice of 1000 with
			// 300 paid and 200 in return notes leaves 500. CalculateOutstanding and SelectInvoice
			// do not subtract ReturnNoteTotal, so the amount prefilled in the popup for this
			// invoice is 700.
			var outstanding = invoice.SalesType == SalesTypeEnum.CreditNote
				? Math.Max(0, invoice.GrandTotal - invoice.AdjustedToBalance - invoice.PaidAmount)
				: Math.Max(0, invoice.GrandTotal - invoice.PaidAmount - invoice.ReturnNoteTotal);
			// default(SalesTypeEnum) is the enum's zero value; documents carrying it are refused
			// along with any status other than Confirmed.
			if (invoice.Status != StatusEnum.Confirmed || invoice.SalesType == default(SalesTypeEnum))
			{
				ShowWarning($"{invoice.InvoiceNo}: payments cannot be recorded on this document.", 3000);
				return;
			}
			if (outstanding <= 0)
			{
				ShowInfo($"{invoice.InvoiceNo} is already fully settled.", 1500);
				return;
			}

			// Selecting the invoice also loads its payment history before the popup is flagged
			// open.
			await OpenPaymentPopup(invoice);
		}

		/// <summary>
		/// Builds a query string of "&amp;name=value" pairs that is appended after the page
		/// parameter of each request, then filters and orders the combined rows on the client.
		/// </summary>
		private async Task LoadInvoices()
		{
			await RunBusy(async () =>
			{
				// No page size is sent, so the server decides how many rows a page holds; every
				// page is fetched below, so unpaid documents past the first one are listed too.
				var queryString = string.Empty;

				// The search term is URL-escaped, so spaces and symbols reach the server intact.
				if (!string.IsNullOrEmpty(_searchTerm))
					queryString += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

				// Dates are recomputed from the preset on each load, so a preset such as
				// "ThisMonth" follows the current BusinessClock day rather than the day it was
				// chosen.
				SetDateRangeFromPeriod();

				// Only the date part is sent, so the end-of-day tick on _toDate is dropped and the
				// server receives the day itself.
				if (_fromDate.HasValue)
					queryString += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";

				if (_toDate.HasValue)
					queryString += $"&toDate={_toDate.Value:yyyy-MM-dd}";

				// The first page supplies TotalPages; the loop below appends each later page's
				// Items into this first response's list.
				var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>($"api/sales/ViewSalesList?page=1{queryString}");
				// A page that fails makes the whole load fail, as the first page does.
				for (var page = 2; response?.IsSuccess == true && response.Data?.Items != null && page <= response.Data.TotalPages; page++)
				{
					// Pages are fetched one after another, each reusing the same filters.
					var next = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>($"api/sales/ViewSalesList?page={page}{queryString}");
					// Replacing response with the failed page routes control to the else branch
					// below, which clears the list and shows that page's message; rows already
					// appended are discarded.
					if (next?.IsSuccess != true || next.Data?.Items == null) { response = next; break; }
					response.Data.Items.AddRange(next.Data.Items);
				}
				if (response?.IsSuccess == true && response.Data?.Items != null)
				{
					var list = response.Data.Items;
					// Rows are filtered again on the client: only Confirmed documents whose
					// PaymentStatus is Unpaid or PartiallyPaid are kept, separately for each type.
					var invoices = list.Where(i => i.SalesType == SalesTypeEnum.TaxInvoice
						&& i.Status == StatusEnum.Confirmed
						&& (i.PaymentStatus == PaymentStatus.Unpaid || i.PaymentStatus == PaymentStatus.PartiallyPaid));
					var creditNotes = list.Where(i => i.SalesType == SalesTypeEnum.CreditNote
						&& i.Status == StatusEnum.Confirmed
						&& (i.PaymentStatus == PaymentStatus.Unpaid || i.PaymentStatus == PaymentStatus.PartiallyPaid));
					// "invoice" and "cn" keep the server's order; "all" and any unknown value
					// merge both sets and sort by InvoiceDate ascending.
					IEnumerable<GetSales> filtered = _typeFilter switch
					{
						"invoice" => invoices,
						"cn" => creditNotes,
						_ => invoices.Concat(creditNotes).OrderBy(i => i.InvoiceDate),
					};
					_invoices = filtered.ToList();
					// Drops ticked ids whose rows are gone, so the bulk button count matches rows
					// that can be paid.
					_selectedInvoiceIds.RemoveWhere(id => !_invoices.Any(i => i.Id == id));
					CalculateSummary();
				}
				else
				{
					// On failure the summary is not recalculated, so the cards keep the previous
					// figures while the list shows as empty.
					_invoices = new List<GetSales>();
					_selectedInvoiceIds.Clear();
					ShowError(response?.Message ?? "Failed to load invoices", 2500);
				}
			});
		}

		/// <summary>
		/// Turns the preset into a local date range from BusinessClock.Today, with the end set to
		/// the last tick of its day via AddDays(1).AddTicks(-1). Example: "ThisMonth" on the 15th
		/// runs from the 1st at midnight to 23:59:59.9999999 on the 15th.
		/// </summary>
		private void SetDateRangeFromPeriod()
		{
			var today = BusinessClock.Today;
			switch (_selectedPeriod)
			{
				case "ThisMonth":
					_fromDate = new DateTime(today.Year, today.Month, 1);
					_toDate = today.AddDays(1).AddTicks(-1);
					break;
				case "LastMonth":
					// Steps back one month and uses DaysInMonth for the last day, so in March the
					// range covers all of February, including the 29th in leap years.
					var lastMonth = today.AddMonths(-1);
					_fromDate = new DateTime(lastMonth.Year, lastMonth.Month, 1);
					_toDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month))
						.AddDays(1).AddTicks(-1);
					break;
				case "Last3Months":
					// Starts exactly three months before today, not at the start of a month.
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
				// Keeps the dates chosen in the dialog and fills only a missing bound: 30 days
				// back for the start, end of today for the end.
				case "Custom":
					_fromDate ??= today.AddDays(-30);
					_toDate ??= today.AddDays(1).AddTicks(-1);
					break;
				// An empty or unknown period clears both bounds, including dates set without a
				// preset, so the whole period is queried.
				default:
					_fromDate = null;
					_toDate = null;
					break;
			}
		}

		/// <summary>
		/// A known preset's label takes priority; a Custom period shows whichever bounds exist;
		/// with no preset the raw dates are shown, and with nothing set the text reads "all
		/// period".
		/// </summary>
		private void UpdateDateFilterSummary()
		{
			if (!string.IsNullOrEmpty(_selectedPeriod))
			{
				// A Custom period with neither date falls through to null, which hides the summary
				// text.
				_dateFilterSummary = _selectedPeriod switch
				{
					"ThisMonth" => "Showing current month",
					"LastMonth" => "Showing last month",
					"Last3Months" => "Showing last 3 months",
					"ThisYear" => "Showing current year",
					"LastYear" => "Showing last year",
					"Custom" when _fromDate.HasValue && _toDate.HasValue =>
						$"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}",
					"Custom" when _fromDate.HasValue =>
						$"Showing from {_fromDate.Value:dd MMM yyyy}",
					"Custom" when _toDate.HasValue =>
						$"Showing until {_toDate.Value:dd MMM yyyy}",
					_ => null
				};
			}
			else if (_fromDate.HasValue && _toDate.HasValue)
			{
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

		/// <summary>
		/// Controls whether the clear-all button appears in the type tab row.
		/// </summary>
		private bool HasActiveFilters()
		{
			return !string.IsNullOrEmpty(_searchTerm)
				|| _typeFilter != "all"
				|| _selectedPaymentStatus.HasValue
				|| !string.IsNullOrEmpty(_selectedPeriod)
				|| _fromDate.HasValue
				|| _toDate.HasValue;
		}

		/// <summary>
		/// Resets every filter and the bulk selection, rebuilds the summary text, then reloads.
		/// </summary>
		private async Task ClearFilters()
		{
			_searchTerm = string.Empty;
			_typeFilter = "all";
			_selectedPaymentStatus = null;
			_selectedPeriod = string.Empty;
			_fromDate = null;
			_toDate = null;
			UpdateDateFilterSummary();
			_selectedInvoiceIds.Clear();
			await LoadInvoices();
		}

		/// <summary>
		/// Value and received totals add up both documents types together on the "all" tab. The
		/// balance floors each row at zero, so an overpaid row cannot lower the total: rows of 400
		/// owed and 50 overpaid give 400.
		/// </summary>
		private void CalculateSummary()
		{
			_summaryTotalInvoiceValue = _invoices.Sum(i => i.GrandTotal);
			_summaryReceived = _invoices.Sum(i => i.PaidAmount);
			_summaryBalance = _invoices.Sum(i =>
				i.SalesType == SalesTypeEnum.CreditNote
					? Math.Max(0, i.GrandTotal - i.AdjustedToBalance - i.PaidAmount)
					: Math.Max(0, i.GrandTotal - i.PaidAmount));
		}

		/// <summary>
		/// SelectInvoice is awaited first, so the history and form values are ready before the
		/// modal renders.
		/// </summary>
		private async Task OpenPaymentPopup(GetSales invoice)
		{
			await SelectInvoice(invoice);
			_isPaymentPopupOpen = true;
		}

		private void ClosePaymentPopup()
		{
			_isPaymentPopupOpen = false;
		}

		/// <summary>
		/// Points the form model at the document and prefills the amount with its outstanding
		/// balance, never below 0.01: a balance of 0 still shows 0.01. Credit notes switch the
		/// payment type to OUT for a refund; everything else posts as IN.
		/// </summary>
		private async Task SelectInvoice(GetSales invoice)
		{
			_selectedInvoice = invoice;
			_paymentModel.SalesId = invoice.Id;
			var outstanding = invoice.SalesType == SalesTypeEnum.CreditNote
				? Math.Max(0, invoice.GrandTotal - invoice.AdjustedToBalance - invoice.PaidAmount)
				: Math.Max(0, invoice.GrandTotal - invoice.PaidAmount);
			_paymentModel.Amount = Math.Max(0.01m, outstanding);
			_paymentModel.PaymentType = invoice.SalesType == SalesTypeEnum.CreditNote
				? PaymentType.OUT : PaymentType.IN;

			await LoadPaymentHistory(invoice.Id);

			// Forces a render because this can run outside an event callback, as it does during
			// initialization.
			StateHasChanged();
		}

		/// <summary>
		/// Switching tabs discards the selection and the selected document before reloading.
		/// </summary>
		private async Task SetTypeFilter(string filter)
		{
			_typeFilter = filter;
			_selectedInvoiceIds.Clear();
			_selectedInvoice = null;
			await LoadInvoices();
		}

		/// <summary>
		/// A failed or empty response falls back to an empty list, which hides the history table.
		/// </summary>
		private async Task LoadPaymentHistory(Guid salesId)
		{
			var response = await ApiService.GetAsync<ResponseModel<List<SalesPaymentHistoryDTO>>>($"api/sales/ViewPaymentHistory/{salesId}");
			if (response?.IsSuccess == true && response.Data != null)
			{
				_paymentHistory = response.Data;
			}
			else
			{
				_paymentHistory = new List<SalesPaymentHistoryDTO>();
			}
		}

		/// <summary>
		/// Does nothing without a selected document. The payment mode is saved before posting, so
		/// it is remembered even if the post fails. On success the list, history and document are
		/// reloaded while the popup stays open, ready for another payment.
		/// </summary>
		private async Task RecordPayment()
		{
			if (_selectedInvoice == null) return;

			await PaymentModeMemory.SaveAsync(LocalStorage, "in", _paymentModel.PaymentMode);
			await RunBusy(async () =>
			{
				var response = await ApiService.PostAsync<ResponseModel<SalesPaymentHistoryDTO>>("api/sales/AddPayment", _paymentModel);
				if (response?.IsSuccess == true)
				{
					ShowSuccess("Payment recorded successfully", 1500);
					await LoadInvoices();
					await LoadPaymentHistory(_selectedInvoice.Id);

					// The document is fetched again rather than taken from _invoices, because once
					// fully paid it no longer appears in the filtered list.
					var refreshResponse = await ApiService.GetAsync<ResponseModel<GetSales>>(
						$"api/sales/ViewSalesDetail/{_selectedInvoice.Id}");
					if (refreshResponse?.IsSuccess == true && refreshResponse.Data != null)
					{
						_selectedInvoice = refreshResponse.Data;
						// Prefills the next payment with what remains, floored at 0.01 as in
						// SelectInvoice.
						_paymentModel.Amount = Math.Max(0.01m, CalculateOutstanding(_selectedInvoice));
					}
				}
				else
				{
					ShowError(response?.Message ?? "Failed to record payment", 2500);
				}
			});
		}

		/// <summary>
		/// A null value becomes empty, which means no preset.
		/// </summary>
		private async Task OnPeriodChanged(string value)
		{
			_selectedPeriod = value ?? string.Empty;
			UpdateDateFilterSummary();
			await LoadInvoices();
		}

		/// <summary>
		/// Opens the MudBlazor dialog seeded with the current period and dates; filters change only
		/// when the dialog closes without cancel and returns a FilterDialogResult.
		/// </summary>
		private async Task OpenFilterDialog()
		{
			var parameters = new DialogParameters<FilterDialog>
			{
				{ x => x.SelectedPeriod, _selectedPeriod },
				{ x => x.FromDate, _fromDate },
				{ x => x.ToDate, _toDate }
			};

			var options = new DialogOptions
			{
				CloseButton = true,
				MaxWidth = MaxWidth.Small,
				FullWidth = true,
				CloseOnEscapeKey = true
			};

			var dialog = await DialogService.ShowAsync<FilterDialog>("Date range & presets", parameters, options);
			var result = await dialog.Result;

			if (result != null && !result.Canceled)
			{
				// Any other result type is ignored and the filters stay as they were.
				var data = result.Data as FilterDialog.FilterDialogResult;
				if (data != null)
				{
					_selectedPeriod = data.SelectedPeriod ?? string.Empty;
					_fromDate = data.FromDate;
					_toDate = data.ToDate;
					UpdateDateFilterSummary();
					await LoadInvoices();
				}
			}
		}

		/// <summary>
		/// Stores the status, clears the selection and selected document, then reloads.
		/// </summary>
		private async Task SetPaymentFilter(PaymentStatus? status)
		{
			_selectedPaymentStatus = status;
			_selectedInvoiceIds.Clear();
			_selectedInvoice = null;
			await LoadInvoices();
		}

		/// <summary>
		/// Only clearing the box reloads at once; non-empty text waits for Enter or the keystroke
		/// debounce.
		/// </summary>
		private async Task OnSearchValueChanged(string value)
		{
			_searchTerm = value ?? string.Empty;
			if (string.IsNullOrEmpty(_searchTerm))
			{
				await LoadInvoices();
			}
		}

		/// <summary>
		/// Only stores the text so the field and _searchTerm stay in sync; no request is made here.
		/// </summary>
		private void OnSearchInputChanged(ChangeEventArgs args)
		{
			_searchTerm = args.Value?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// Enter cancels any pending timer and reloads at once. Any other key restarts a single 500
		/// ms timer (Timeout.Infinite means it never repeats), so only the last key of a burst
		/// triggers a load. The timer fires on a thread-pool thread, so InvokeAsync moves the load
		/// back onto the component's dispatcher.
		/// </summary>
		private void OnSearchChanged(KeyboardEventArgs args)
		{
			if (args.Key == "Enter")
			{
				_searchTimer?.Dispose();
				_ = InvokeAsync(async () => await LoadInvoices());
				return;
			}

			_searchTimer?.Dispose();
			_searchTimer = new Timer(async _ =>
			{
				await InvokeAsync(async () => await LoadInvoices());
			}, null, 500, Timeout.Infinite);
		}

		private bool IsInvoiceSelected(Guid invoiceId) => _selectedInvoiceIds.Contains(invoiceId);

		/// <summary>
		/// The checkbox change event carries a bool; only true adds the id, anything else removes
		/// it.
		/// </summary>
		private void ToggleInvoiceSelection(Guid invoiceId, ChangeEventArgs args)
		{
			if (args.Value is true)
				_selectedInvoiceIds.Add(invoiceId);
			else
				_selectedInvoiceIds.Remove(invoiceId);
		}

		/// <summary>
		/// Selectable rows are non-credit-note rows with GrandTotal − PaidAmount above zero, the
		/// same rule used for showing checkboxes. With no selectable rows the result is false, so
		/// the header box shows unchecked.
		/// </summary>
		private bool AreAllInvoicesSelected()
		{
			var selectableInvoiceIds = _invoices.Where(i => i.SalesType != SalesTypeEnum.CreditNote && i.GrandTotal - i.PaidAmount > 0).Select(i => i.Id).ToList();
			return selectableInvoiceIds.Any() && selectableInvoiceIds.All(id => _selectedInvoiceIds.Contains(id));
		}

		/// <summary>
		/// Adds or removes only the selectable rows, leaving any other ids in the set untouched.
		/// </summary>
		private void ToggleSelectAllInvoices(ChangeEventArgs args)
		{
			var selectableInvoiceIds = _invoices.Where(i => i.SalesType != SalesTypeEnum.CreditNote && i.GrandTotal - i.PaidAmount > 0).Select(i => i.Id).ToList();
			if (args.Value is true)
			{
				foreach (var invoiceId in selectableInvoiceIds)
					_selectedInvoiceIds.Add(invoiceId);
			}
			else
			{
				foreach (var invoiceId in selectableInvoiceIds)
					_selectedInvoiceIds.Remove(invoiceId);
			}
		}

		/// <summary>
		/// Works from rows still in _invoices, so ids no longer listed are ignored, and asks for
		/// confirmation showing the count and combined outstanding amount.
		/// </summary>
		private async Task OpenBulkPaymentDialog()
		{
			if (!_selectedInvoiceIds.Any())
				return;

			var selectedInvoices = _invoices.Where(i => _selectedInvoiceIds.Contains(i.Id)).ToList();
			if (!selectedInvoices.Any())
				return;

			// Uses the same per-type, zero-floored formula as CalculateOutstanding.
			var totalOutstanding = selectedInvoices.Sum(i =>
				i.SalesType == SalesTypeEnum.CreditNote
					? Math.Max(0, i.GrandTotal - i.AdjustedToBalance - i.PaidAmount)
					: Math.Max(0, i.GrandTotal - i.PaidAmount));
			if (totalOutstanding <= 0)
			{
				ShowInfo("Selected invoices are already fully paid.", 1500);
				return;
			}

			var confirmed = await DialogService.ShowMessageBox(
				"Bulk Payment",
				$"Record full payments for {selectedInvoices.Count} invoices (total {FormatAmount(totalOutstanding)})?",
				yesText: "Confirm",
				noText: "Cancel");

			if (confirmed == true)
			{
				await RecordBulkPaymentsAsync(selectedInvoices);
			}
		}

		/// <summary>
		/// Posts one payment per document in sequence, each for its full outstanding balance with
		/// the current payment mode, type IN, the current UTC time and the note "Bulk payment". A
		/// failed post is recorded and the loop moves on, so earlier successes stand.
		/// </summary>
		private async Task RecordBulkPaymentsAsync(List<GetSales> invoices)
		{
			await PaymentModeMemory.SaveAsync(LocalStorage, "in", _paymentModel.PaymentMode);
			await RunBusy(async () =>
			{
				var errors = new List<string>();
				foreach (var invoice in invoices)
				{
					var outstanding = invoice.SalesType == SalesTypeEnum.CreditNote
						? Math.Max(0, invoice.GrandTotal - invoice.AdjustedToBalance - invoice.PaidAmount)
						: Math.Max(0, invoice.GrandTotal - invoice.PaidAmount);
					// Rows with nothing outstanding are skipped without a request.
					if (outstanding <= 0)
						continue;

					var payment = new AddNewSalesPayment
					{
						SalesId = invoice.Id,
						Amount = outstanding,
						PaymentMode = _paymentModel.PaymentMode,
						PaymentType = PaymentType.IN,
						PaymentDate = DateTime.UtcNow,
						Note = "Bulk payment"
					};

					var response = await ApiService.PostAsync<ResponseModel<SalesPaymentHistoryDTO>>("api/sales/AddPayment", payment);
					if (response?.IsSuccess != true)
					{
						errors.Add($"Invoice {invoice.InvoiceNo}: {response?.Message ?? "Failed to record payment"}");
					}
				}

				// The list is reloaded before reporting, so paid rows disappear whether or not
				// some posts failed.
				await LoadInvoices();
				if (errors.Any())
				{
					// Shows at most three failures followed by a count of the rest: five failures
					// give three lines plus "+ 2 more".
					ShowError($"Some payments failed:\n{string.Join("\n", errors.Take(3))}{(errors.Count > 3 ? $"\n+ {errors.Count - 3} more" : string.Empty)}", 2500);
				}
				else
				{
					ShowSuccess("Bulk payments recorded successfully", 1500);
				}
				// The selection is cleared even when some payments failed.
				_selectedInvoiceIds.Clear();
			});
		}

		/// <summary>
		/// Shared by the cards, the table, the popup details and RecordPayment, so they all show
		/// the same balance.
		/// </summary>
		private static decimal CalculateOutstanding(GetSales invoice)
		{
			return invoice.SalesType == SalesTypeEnum.CreditNote
				? Math.Max(0, invoice.GrandTotal - invoice.AdjustedToBalance - invoice.PaidAmount)
				: Math.Max(0, invoice.GrandTotal - invoice.PaidAmount);
		}

		/// <summary>
		/// Falls back to the party's mobile number with country code when the name is blank.
		/// </summary>
		private static string GetCustomerName(GetSales invoice)
		{
			return string.IsNullOrWhiteSpace(invoice.Party?.Name)
				? Helpers.Helpers.FormatMobileWithCountryCode(invoice.Party?.CountryCode ?? string.Empty, invoice.Party?.Mobile ?? string.Empty)
				: invoice.Party?.Name;
		}

		/// <summary>
		/// Uses InvoiceDate unless it holds the default value, then CreatedDate, then "-".
		/// </summary>
		private static string FormatInvoiceDate(GetSales invoice)
		{
			return invoice.InvoiceDate != default
				? invoice.InvoiceDate.ToString("dd MMM yyyy")
				: invoice.CreatedDate?.ToString("dd MMM yyyy") ?? "-";
		}

		/// <summary>
		/// Sequence numbers are fixed per call site, and helpers such as RenderTypeTab reuse theirs
		/// on each call; Blazor uses them to match elements between renders. While busy, a spinner
		/// replaces the list, and the popup is added last so it overlays the page.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Record Payment")));
			builder.CloseComponent();

			builder.OpenElement(4, "div");
			RenderHeader(builder);
			RenderFilterToolbar(builder);
			RenderSummaryCards(builder);

			if (IsBusy)
			{
				builder.AddMarkupContent(166, "<div class=\"d-flex justify-content-center py-4\"><div class=\"spinner-border text-primary\" role=\"status\" aria-label=\"Loading\"></div></div>");
			}
			else if (_invoices.Any())
			{
				RenderInvoiceCards(builder);
				RenderInvoiceTable(builder);
			}
			else
			{
				RenderEmptyState(builder);
			}

			// Both checks are needed because RenderPaymentPopup reads _selectedInvoice without a
			// null test.
			if (_isPaymentPopupOpen && _selectedInvoice != null)
			{
				RenderPaymentPopup(builder);
			}
			builder.CloseElement();
		}

		private void RenderHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
			builder.AddMarkupContent(7, "<h6 class=\"mb-0 font-weight-medium\">Record Payment</h6>");
			// The bulk button stays hidden on the credit note tab even if ids are still selected.
			if (_selectedInvoiceIds.Any() && _typeFilter != "cn")
			{
				builder.OpenElement(8, "button");
				builder.AddAttribute(9, "type", "button");
				builder.AddAttribute(10, "class", "btn btn-primary btn-sm");
				builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBulkPaymentDialog));
				builder.AddContent(12, $"Bulk Payment ({_selectedInvoiceIds.Count})");
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		private void RenderFilterToolbar(RenderTreeBuilder builder)
		{
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "sales-list-filter-toolbar mb-2");
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "row g-2 align-items-center");

			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "col-12 col-md-5 col-lg-4");
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "d-flex gap-1 align-items-stretch");
			// The input's value is reset from _searchTerm on each render; oninput keeps the two
			// equal between renders.
			builder.OpenElement(24, "input");
			builder.AddAttribute(25, "value", _searchTerm);
			builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputChanged));
			builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchChanged));
			builder.AddAttribute(28, "placeholder", "Search invoice / CN, customer...");
			builder.AddAttribute(29, "class", "form-control form-control-sm flex-grow-1 min-w-0");
			builder.CloseElement();
			builder.OpenElement(31, "button");
			builder.AddAttribute(32, "type", "button");
			builder.AddAttribute(33, "class", "btn btn-outline-secondary btn-sm sales-list-date-filter-btn d-flex align-items-center justify-content-center flex-shrink-0");
			builder.AddAttribute(34, "title", "Date range &amp; presets");
			builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilterDialog));
			builder.AddMarkupContent(36, "<span class=\"material-symbols-outlined\" style=\"font-size: 20px;\">calendar_month</span>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(38, "div");
			builder.AddAttribute(39, "class", "col-12 col-md min-w-0");
			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "d-flex flex-column flex-md-row align-items-start align-items-md-center justify-content-md-end gap-1 gap-md-2 h-100");
			if (!string.IsNullOrWhiteSpace(_dateFilterSummary))
			{
				builder.OpenElement(42, "small");
				builder.AddAttribute(43, "class", "text-muted sales-list-date-filter-summary lh-sm");
				builder.AddContent(44, _dateFilterSummary);
				builder.CloseElement();
			}
			builder.OpenElement(45, "div");
			builder.AddAttribute(46, "class", "status-filter-scroll sales-list-payment-chips sales-list-payment-chips--row w-100");
			builder.OpenElement(47, "ul");
			builder.AddAttribute(48, "class", "nav filter-tabs d-flex mb-0 align-items-center flex-md-nowrap flex-wrap");
			RenderTypeTab(builder, "all", "All");
			RenderTypeTab(builder, "invoice", "Invoices");
			RenderTypeTab(builder, "cn", "CN Refunds");
			// The clear-all button appears only when HasActiveFilters finds a non-default filter.
			if (HasActiveFilters())
			{
				builder.OpenElement(72, "li");
				builder.AddAttribute(73, "class", "nav-item ms-1 d-flex align-items-center flex-shrink-0");
				builder.OpenElement(74, "button");
				builder.AddAttribute(75, "type", "button");
				builder.AddAttribute(76, "class", "btn btn-link p-1 sales-list-clear-all");
				builder.AddAttribute(77, "title", "Clear all filters");
				builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
				builder.AddMarkupContent(79, "<span class=\"material-symbols-outlined\" style=\"font-size: 20px; line-height: 1;\">close</span>");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// The lambda captures filter, so each of the three tabs switches to its own value.
		/// </summary>
		private void RenderTypeTab(RenderTreeBuilder builder, string filter, string label)
		{
			builder.OpenElement(49, "li");
			builder.AddAttribute(50, "class", "nav-item");
			builder.OpenElement(51, "button");
			builder.AddAttribute(52, "type", "button");
			builder.AddAttribute(53, "class", "nav-link " + (_typeFilter == filter ? "active" : ""));
			builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetTypeFilter(filter)));
			builder.AddContent(55, label);
			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderSummaryCards(RenderTreeBuilder builder)
		{
			// Labels switch to refund wording only on the "cn" tab; on "all" the cards mix invoice
			// and credit note amounts.
			var isCnFilter = _typeFilter == "cn";
			builder.OpenElement(81, "div");
			builder.AddAttribute(82, "class", "row g-2 mb-2 dashboard-stat-scroll sales-list-summary");
			RenderStatCard(builder,
				isCnFilter ? "CN Value" : "Invoice Value",
				FormatCompactAmount(_summaryTotalInvoiceValue),
				FormatAmount(_summaryTotalInvoiceValue),
				"Filter applied total",
				"warning", "receipt_long");
			RenderStatCard(builder,
				isCnFilter ? "Refunded" : "Received",
				FormatCompactAmount(_summaryReceived),
				FormatAmount(_summaryReceived),
				isCnFilter ? "Cash refunded so far" : "Collected from shown invoices",
				"success", "check_circle");
			RenderStatCard(builder,
				isCnFilter ? "To Refund" : "Outstanding",
				FormatCompactAmount(_summaryBalance),
				FormatAmount(_summaryBalance),
				isCnFilter ? "Cash still to be returned" : "Remaining due amount",
				"info", "account_balance_wallet");
			// Passing null for valueTitle gives a plain class and no tooltip, since the record
			// count needs no full-amount hover text.
			RenderStatCard(builder,
				"Records",
				_invoices.Count.ToString(),
				null,
				"Filtered list",
				"primary", "description");
			builder.CloseElement();
		}

		/// <summary>
		/// When valueTitle is given, the card shows the compact amount and a tooltip with the full
		/// amount, plus a class for fitting long values.
		/// </summary>
		private void RenderStatCard(RenderTreeBuilder builder, string label, string value, string valueTitle, string note, string iconVariant, string icon)
		{
			builder.OpenElement(83, "div");
			builder.AddAttribute(84, "class", "col-12 col-sm-6 col-md-3 dashboard-stat-col");
			builder.OpenElement(85, "div");
			builder.AddAttribute(86, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
			builder.OpenElement(87, "div");
			builder.AddAttribute(88, "class", "d-flex justify-content-between align-items-start");
			builder.OpenElement(89, "div");
			builder.OpenElement(90, "p");
			builder.AddAttribute(91, "class", "stat-card-label mb-1");
			builder.AddContent(92, label);
			builder.CloseElement();
			builder.OpenElement(94, "h5");
			builder.AddAttribute(95, "class", valueTitle != null ? "stat-card-value stat-card-value-fit mb-1" : "stat-card-value mb-1");
			builder.AddAttribute(96, "style", "font-size: 1.4em;");
			if (valueTitle != null)
			{
				builder.AddAttribute(97, "title", valueTitle);
			}
			builder.AddContent(98, value);
			builder.CloseElement();
			builder.OpenElement(121, "small");
			builder.AddAttribute(122, "class", "text-muted mb-0");
			builder.AddContent(123, note);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(125, $"<span class=\"dashboard-stat-icon dashboard-stat-icon-{iconVariant}\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">{icon}</span></span>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Cards render only below the md breakpoint and the table only at md and above, but both
		/// are always built.
		/// </summary>
		private void RenderInvoiceCards(RenderTreeBuilder builder)
		{
			builder.OpenElement(167, "div");
			builder.AddAttribute(168, "class", "d-md-none record-card-list");
			foreach (var invoice in _invoices)
			{
				var current = invoice;
				var isCn = current.SalesType == SalesTypeEnum.CreditNote;
				var outstanding = CalculateOutstanding(current);

				builder.OpenComponent<RmListRow>(169);
				builder.AddComponentParameter(170, "Title", GetCustomerName(current));
				builder.AddComponentParameter(171, "Subtitle", current.InvoiceNo + " · " + (isCn ? "Credit note" : "Invoice"));
				builder.AddComponentParameter(172, "Meta", FormatInvoiceDate(current));
				builder.AddComponentParameter(173, "Amount", FormatAmount(outstanding));
				builder.AddComponentParameter(174, "AmountClass", outstanding > 0 ? "text-danger" : "text-success");
				builder.AddComponentParameter(175, "AmountTitle", $"Total {FormatAmount(current.GrandTotal)} · {(isCn ? "Refunded" : "Paid")} {FormatAmount(current.PaidAmount)}");
				builder.AddComponentParameter(176, "Chip", isCn ? "To refund" : "Due");
				builder.AddComponentParameter(177, "ChipClass", isCn ? "status-badge-returned" : "status-badge-partial");
				builder.AddComponentParameter(178, "Accent", outstanding > 0 ? "#d32f2f" : "#2e7d32");
				builder.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create(this, () => OpenPaymentPopup(current)));
				builder.AddComponentParameter(180, "ActionsTitle", "Invoice actions");
				builder.AddAttribute(181, "Leading", (RenderFragment)(leadingBuilder =>
				{
					// A checkbox appears only for an invoice with a balance and not on the "cn"
					// tab, matching the selectable-row rule.
					if (_typeFilter != "cn" && outstanding > 0 && !isCn)
					{
						leadingBuilder.OpenElement(182, "input");
						leadingBuilder.AddAttribute(183, "type", "checkbox");
						leadingBuilder.AddAttribute(184, "class", "form-check-input m-0");
						leadingBuilder.AddAttribute(185, "checked", IsInvoiceSelected(current.Id));
						leadingBuilder.AddAttribute(186, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleInvoiceSelection(current.Id, e)));
						leadingBuilder.CloseElement();
					}
				}));
				builder.AddAttribute(187, "Actions", (RenderFragment)(actionsBuilder =>
				{
					actionsBuilder.OpenElement(188, "button");
					actionsBuilder.AddAttribute(189, "type", "button");
					actionsBuilder.AddAttribute(190, "class", "rm-overflow-menu-action");
					actionsBuilder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPaymentPopup(current)));
					actionsBuilder.AddMarkupContent(192, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">payments</span></span>");
					actionsBuilder.OpenElement(193, "span");
					actionsBuilder.AddContent(194, isCn ? "Refund Out" : "Collect payment");
					actionsBuilder.CloseElement();
					actionsBuilder.CloseElement();
				}));
				builder.CloseComponent();
			}
			builder.CloseElement();
		}

		/// <summary>
		/// The checkbox column is left out of both the header and every row on the "cn" tab, so the
		/// columns stay aligned.
		/// </summary>
		private void RenderInvoiceTable(RenderTreeBuilder builder)
		{
			var isCnFilter = _typeFilter == "cn";

			builder.OpenElement(195, "div");
			builder.AddAttribute(196, "class", "card border-0 shadow-sm d-none d-md-block");
			builder.OpenElement(197, "div");
			builder.AddAttribute(198, "class", "table-responsive");
			builder.OpenElement(199, "table");
			builder.AddAttribute(200, "class", "table table-sm table-hover mb-0 align-middle");

			builder.OpenElement(201, "thead");
			builder.AddAttribute(202, "class", "table-light");
			builder.OpenElement(203, "tr");
			if (!isCnFilter)
			{
				builder.OpenElement(204, "th");
				builder.AddAttribute(205, "style", "width: 36px;");
				builder.OpenElement(206, "input");
				builder.AddAttribute(207, "type", "checkbox");
				builder.AddAttribute(208, "class", "form-check-input");
				builder.AddAttribute(209, "checked", AreAllInvoicesSelected());
				builder.AddAttribute(210, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleSelectAllInvoices));
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.AddMarkupContent(211, "<th>Date</th>");
			builder.OpenElement(212, "th");
			builder.AddContent(213, isCnFilter ? "CN No" : "Invoice No");
			builder.CloseElement();
			builder.AddMarkupContent(215, "<th>Type</th>");
			builder.AddMarkupContent(216, "<th>Customer</th>");
			builder.AddMarkupContent(217, "<th class=\"text-end\">Total</th>");
			builder.OpenElement(218, "th");
			builder.AddAttribute(219, "class", "text-end");
			builder.AddContent(220, isCnFilter ? "Refunded" : "Paid");
			builder.CloseElement();
			builder.OpenElement(222, "th");
			builder.AddAttribute(223, "class", "text-end");
			builder.AddContent(224, isCnFilter ? "To Refund" : "Outstanding");
			builder.CloseElement();
			builder.AddMarkupContent(226, "<th class=\"text-end\">Action</th>");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(228, "tbody");
			foreach (var invoice in _invoices)
			{
				var current = invoice;
				var isCn = current.SalesType == SalesTypeEnum.CreditNote;
				var outstanding = CalculateOutstanding(current);
				var hasOutstanding = outstanding > 0;

				builder.OpenElement(229, "tr");
				builder.AddAttribute(230, "style", "cursor: pointer;");
				// Clicking anywhere on the row opens the payment popup for that document.
				builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPaymentPopup(current)));
				if (!isCnFilter)
				{
					builder.OpenElement(232, "td");
					if (hasOutstanding && !isCn)
					{
						builder.OpenElement(233, "input");
						builder.AddAttribute(234, "type", "checkbox");
						builder.AddAttribute(235, "class", "form-check-input");
						builder.AddAttribute(236, "checked", IsInvoiceSelected(current.Id));
						builder.AddAttribute(237, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleInvoiceSelection(current.Id, e)));
						// Stops the click from reaching the row, so ticking the box does not also
						// open the popup.
						builder.AddEventStopPropagationAttribute(238, "onclick", true);
						builder.CloseElement();
					}
					builder.CloseElement();
				}

				builder.OpenElement(239, "td");
				builder.AddContent(240, FormatInvoiceDate(current));
				builder.CloseElement();

				builder.OpenElement(242, "td");
				builder.AddAttribute(243, "class", "fw-medium");
				builder.AddContent(244, current.InvoiceNo);
				builder.CloseElement();

				builder.OpenElement(246, "td");
				if (isCn)
					builder.AddMarkupContent(247, "<span class=\"status-badge status-badge-returned\">CN</span>");
				else
					builder.AddMarkupContent(248, "<span class=\"status-badge status-badge-paid\">Invoice</span>");
				builder.CloseElement();

				builder.OpenElement(250, "td");
				builder.AddContent(251, GetCustomerName(current));
				builder.CloseElement();

				builder.OpenElement(253, "td");
				builder.AddAttribute(254, "class", "text-end");
				builder.AddContent(255, FormatAmount(current.GrandTotal));
				builder.CloseElement();

				builder.OpenElement(257, "td");
				builder.AddAttribute(258, "class", "text-end text-success");
				builder.AddContent(259, FormatAmount(current.PaidAmount));
				builder.CloseElement();

				builder.OpenElement(261, "td");
				builder.AddAttribute(262, "class", "text-end fw-medium " + (hasOutstanding ? "text-danger" : "text-success"));
				builder.AddContent(263, FormatAmount(outstanding));
				builder.CloseElement();

				builder.OpenElement(265, "td");
				builder.AddAttribute(266, "class", "text-end");
				builder.OpenElement(267, "button");
				builder.AddAttribute(268, "type", "button");
				builder.AddAttribute(269, "class", "btn btn-outline-primary btn-sm");
				builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPaymentPopup(current)));
				builder.AddContent(271, isCn ? "Refund Out" : "Collect");
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// The message reflects the search text first, then the active tab.
		/// </summary>
		private void RenderEmptyState(RenderTreeBuilder builder)
		{
			builder.OpenElement(272, "div");
			builder.AddAttribute(273, "class", "text-center p-4 border rounded");
			builder.AddMarkupContent(274, "<span class=\"material-symbols-outlined mb-2 text-secondary\" style=\"font-size:2rem\">payments</span>");
			builder.OpenElement(275, "p");
			builder.AddAttribute(276, "class", "fw-medium mb-1");
			if (!string.IsNullOrWhiteSpace(_searchTerm))
				builder.AddContent(277, "No records found with this search criteria");
			else if (_typeFilter == "cn")
				builder.AddContent(278, "No pending CN refunds found");
			else if (_typeFilter == "invoice")
				builder.AddContent(279, "No due invoices found");
			else
				builder.AddContent(280, "No pending payments found");
			builder.CloseElement();
			builder.AddMarkupContent(282, "<p class=\"text-muted small mb-0\">Try changing the search text, date, or type filter.</p>");
			builder.CloseElement();
		}

		/// <summary>
		/// Clicking the dark backdrop closes the popup; the inner dialog stops click propagation so
		/// clicks inside the form do not reach the backdrop.
		/// </summary>
		private void RenderPaymentPopup(RenderTreeBuilder builder)
		{
			var isCnModal = _selectedInvoice.SalesType == SalesTypeEnum.CreditNote;

			builder.OpenElement(283, "div");
			builder.AddAttribute(284, "class", "modal fade show d-block");
			builder.AddAttribute(285, "tabindex", "-1");
			builder.AddAttribute(286, "style", "background-color: rgba(0, 0, 0, 0.45);");
			builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePaymentPopup));
			builder.OpenElement(288, "div");
			builder.AddAttribute(289, "class", "modal-dialog modal-dialog-centered modal-dialog-scrollable modal-lg");
			builder.AddEventStopPropagationAttribute(290, "onclick", true);
			builder.OpenElement(291, "div");
			builder.AddAttribute(292, "class", "modal-content border-0 shadow-sm");

			builder.OpenElement(293, "div");
			builder.AddAttribute(294, "class", "modal-header py-2");
			builder.OpenElement(295, "h6");
			builder.AddAttribute(296, "class", "modal-title mb-0");
			builder.AddContent(297, isCnModal ? "Record Refund to Customer" : "Record Payment Received");
			builder.CloseElement();
			builder.OpenElement(299, "button");
			builder.AddAttribute(300, "type", "button");
			builder.AddAttribute(301, "class", "btn-close");
			builder.AddAttribute(302, "aria-label", "Close");
			builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePaymentPopup));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(305, "div");
			builder.AddAttribute(306, "class", "modal-body");
			RenderSelectedInvoiceDetails(builder, isCnModal);
			RenderPaymentForm(builder, isCnModal);
			RenderPaymentHistory(builder, isCnModal);
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderSelectedInvoiceDetails(RenderTreeBuilder builder, bool isCnModal)
		{
			builder.OpenElement(307, "div");
			builder.AddAttribute(308, "class", "card border bg-light mb-3");
			builder.OpenElement(309, "div");
			builder.AddAttribute(310, "class", "card-body py-2");
			builder.OpenElement(311, "div");
			builder.AddAttribute(312, "class", "row g-2");

			builder.OpenElement(313, "div");
			builder.AddAttribute(314, "class", "col-12 col-md-6");
			builder.OpenElement(315, "small");
			builder.AddAttribute(316, "class", "text-muted d-block");
			builder.AddContent(317, isCnModal ? "Credit Note" : "Invoice");
			builder.CloseElement();
			builder.OpenElement(318, "span");
			builder.AddAttribute(319, "class", "fw-medium");
			builder.AddContent(320, _selectedInvoice.InvoiceNo);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(322, "div");
			builder.AddAttribute(323, "class", "col-12 col-md-6");
			builder.AddMarkupContent(324, "<small class=\"text-muted d-block\">Customer</small>");
			builder.OpenElement(325, "span");
			// Shows only Party.Name, so a customer known only by mobile number shows blank here,
			// unlike GetCustomerName.
			builder.AddContent(326, _selectedInvoice.Party?.Name);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(328, "div");
			builder.AddAttribute(329, "class", "col-12 col-md-4");
			builder.AddMarkupContent(330, "<small class=\"text-muted d-block\">Total</small>");
			builder.OpenElement(331, "span");
			builder.AddContent(332, FormatAmount(_selectedInvoice.GrandTotal));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(334, "div");
			builder.AddAttribute(335, "class", "col-12 col-md-4");
			builder.OpenElement(336, "small");
			builder.AddAttribute(337, "class", "text-muted d-block");
			builder.AddContent(338, isCnModal ? "Refunded" : "Paid");
			builder.CloseElement();
			builder.OpenElement(339, "span");
			builder.AddAttribute(340, "class", "text-success");
			builder.AddContent(341, FormatAmount(_selectedInvoice.PaidAmount));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(343, "div");
			builder.AddAttribute(344, "class", "col-12 col-md-4");
			builder.OpenElement(345, "small");
			builder.AddAttribute(346, "class", "text-muted d-block");
			builder.AddContent(347, isCnModal ? "Still to Refund" : "Outstanding");
			builder.CloseElement();
			builder.OpenElement(348, "span");
			builder.AddAttribute(349, "class", "fw-medium text-danger");
			builder.AddContent(350, FormatAmount(CalculateOutstanding(_selectedInvoice)));
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// EditForm validates _paymentModel with its data annotations and calls RecordPayment only
		/// when validation passes; the fields are bound by hand with Value, ValueChanged and
		/// ValueExpression.
		/// </summary>
		private void RenderPaymentForm(RenderTreeBuilder builder, bool isCnModal)
		{
			builder.OpenComponent<EditForm>(352);
			builder.AddComponentParameter(353, "Model", _paymentModel);
			builder.AddComponentParameter(354, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, RecordPayment));
			builder.AddAttribute(355, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
			{
				formBuilder.OpenComponent<DataAnnotationsValidator>(356);
				formBuilder.CloseComponent();
				formBuilder.OpenComponent<ValidationSummary>(358);
				formBuilder.CloseComponent();

				formBuilder.OpenElement(360, "div");
				formBuilder.AddAttribute(361, "class", "row g-2");

				formBuilder.OpenElement(362, "div");
				formBuilder.AddAttribute(363, "class", "col-12 col-md-6");
				formBuilder.OpenElement(364, "label");
				formBuilder.AddAttribute(365, "class", "form-label form-label-sm mb-1");
				formBuilder.AddContent(366, isCnModal ? "Refund Amount" : "Payment Amount");
				formBuilder.CloseElement();
				formBuilder.OpenComponent<InputNumber<decimal>>(368);
				formBuilder.AddComponentParameter(369, "class", "form-control form-control-sm");
				formBuilder.AddComponentParameter(370, "step", "0.01");
				formBuilder.AddComponentParameter(371, "Value", _paymentModel.Amount);
				// ValueChanged writes straight into the shared model, and ValueExpression lets
				// EditForm match validation messages to the Amount field.
				formBuilder.AddComponentParameter(372, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { _paymentModel.Amount = value; }));
				formBuilder.AddComponentParameter(373, "ValueExpression", (Expression<Func<decimal>>)(() => _paymentModel.Amount));
				formBuilder.CloseComponent();
				formBuilder.CloseElement();

				formBuilder.OpenElement(375, "div");
				formBuilder.AddAttribute(376, "class", "col-12 col-md-6");
				formBuilder.AddMarkupContent(377, "<label class=\"form-label form-label-sm mb-1\">Payment Mode</label>");
				formBuilder.OpenComponent<InputSelect<PaymentMode>>(378);
				formBuilder.AddComponentParameter(379, "class", "form-select form-select-sm");
				formBuilder.AddComponentParameter(380, "Value", _paymentModel.PaymentMode);
				formBuilder.AddComponentParameter(381, "ValueChanged", EventCallback.Factory.Create<PaymentMode>(this, value => { _paymentModel.PaymentMode = value; }));
				formBuilder.AddComponentParameter(382, "ValueExpression", (Expression<Func<PaymentMode>>)(() => _paymentModel.PaymentMode));
				formBuilder.AddComponentParameter(383, "ChildContent", (RenderFragment)(optionBuilder =>
				{
					// Builds one option per PaymentMode value, using the enum name as both value
					// and text.
					foreach (PaymentMode mode in Enum.GetValues(typeof(PaymentMode)))
					{
						optionBuilder.OpenElement(384, "option");
						optionBuilder.AddAttribute(385, "value", mode);
						optionBuilder.AddContent(386, mode);
						optionBuilder.CloseElement();
					}
				}));
				formBuilder.CloseComponent();
				formBuilder.CloseElement();

				formBuilder.OpenElement(388, "div");
				formBuilder.AddAttribute(389, "class", "col-12 col-md-6");
				formBuilder.AddMarkupContent(390, "<label class=\"form-label form-label-sm mb-1\">Date</label>");
				formBuilder.OpenComponent<InputDate<DateTime>>(391);
				formBuilder.AddComponentParameter(392, "class", "form-control form-control-sm");
				formBuilder.AddComponentParameter(393, "Value", _paymentModel.PaymentDate);
				formBuilder.AddComponentParameter(394, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => { _paymentModel.PaymentDate = value; }));
				formBuilder.AddComponentParameter(395, "ValueExpression", (Expression<Func<DateTime>>)(() => _paymentModel.PaymentDate));
				formBuilder.CloseComponent();
				formBuilder.CloseElement();

				formBuilder.OpenElement(397, "div");
				formBuilder.AddAttribute(398, "class", "col-12");
				formBuilder.AddMarkupContent(399, "<label class=\"form-label form-label-sm mb-1\">Reference / Notes</label>");
				formBuilder.OpenComponent<InputTextArea>(400);
				formBuilder.AddComponentParameter(401, "class", "form-control form-control-sm");
				formBuilder.AddComponentParameter(402, "rows", "2");
				formBuilder.AddComponentParameter(403, "Value", _paymentModel.Note);
				formBuilder.AddComponentParameter(404, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _paymentModel.Note = value; }));
				formBuilder.AddComponentParameter(405, "ValueExpression", (Expression<Func<string>>)(() => _paymentModel.Note));
				formBuilder.CloseComponent();
				formBuilder.CloseElement();

				formBuilder.OpenElement(407, "div");
				formBuilder.AddAttribute(408, "class", "col-12");
				formBuilder.OpenElement(409, "button");
				formBuilder.AddAttribute(410, "type", "submit");
				formBuilder.AddAttribute(411, "class", "btn btn-primary btn-sm w-100");
				// Disabled while busy so one click cannot post the same payment twice.
				formBuilder.AddAttribute(412, "disabled", IsBusy);
				formBuilder.AddContent(413, isCnModal ? "Record Refund" : "Record Payment");
				formBuilder.CloseElement();
				formBuilder.CloseElement();

				formBuilder.CloseElement();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Skips the whole section, divider included, when there is no history.
		/// </summary>
		private void RenderPaymentHistory(RenderTreeBuilder builder, bool isCnModal)
		{
			if (!_paymentHistory.Any())
				return;

			builder.AddMarkupContent(414, "<hr class=\"my-3\">");
			builder.OpenElement(415, "h6");
			builder.AddAttribute(416, "class", "mb-2");
			builder.AddContent(417, isCnModal ? "Refund History" : "Payment History");
			builder.CloseElement();
			builder.OpenElement(419, "div");
			builder.AddAttribute(420, "class", "table-responsive");
			builder.OpenElement(421, "table");
			builder.AddAttribute(422, "class", "table table-sm align-middle mb-0");
			builder.AddMarkupContent(423, "<thead><tr><th>Amount</th><th>Mode</th><th>Date</th><th>Note</th></tr></thead>");
			builder.OpenElement(424, "tbody");
			foreach (var payment in _paymentHistory)
			{
				builder.OpenElement(425, "tr");
				builder.OpenElement(426, "td");
				builder.AddAttribute(427, "class", "fw-medium");
				builder.AddContent(428, FormatAmount(payment.Amount));
				builder.CloseElement();
				builder.OpenElement(430, "td");
				builder.AddContent(431, payment.PaymentMode);
				builder.CloseElement();
				builder.OpenElement(433, "td");
				// History dates use day/month/year digits, unlike the day-month-name format used
				// elsewhere on the page.
				builder.AddContent(434, payment.PaymentDate.ToString("dd/MM/yyyy"));
				builder.CloseElement();
				builder.OpenElement(436, "td");
				builder.AddContent(437, string.IsNullOrWhiteSpace(payment.Note) ? "-" : payment.Note);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
