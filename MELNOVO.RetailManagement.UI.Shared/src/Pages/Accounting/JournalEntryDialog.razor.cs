/*
 * A Blazor dialog for creating or editing an accounting journal entry, made up of debit and credit
 * lines. On start it keeps the passed entry as either a create model or an update model and loads
 * the active accounts. The edit handlers then change that model's line list in place, and the
 * totals and balance check are worked out again from the lines each time they are read. Save
 * checks balance, line count, accounts and amounts. It then sends a PUT or POST and closes the
 * dialog only when the server reports success.
 */
using Microsoft.AspNetCore.Components;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Threading;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    public partial class JournalEntryDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the hosting MudBlazor dialog; Save and Cancel use it to close the dialog
        /// with a result.
        /// </summary>
        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; } = default!;

        [Inject]
        private IAPIService ApiService { get; set; } = default!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        [Parameter]
        public object JournalEntry { get; set; } = default!; // Can be CreateJournalEntry or UpdateJournalEntry

        [Parameter]
        public bool IsEdit { get; set; }

        /// <summary>
        /// True while the save request is running; the finally block in Save resets it even on an
        /// early return or an exception.
        /// </summary>
        private bool IsSaving { get; set; }
        private List<GetAccount> _accounts = new();
        /// <summary>
        /// Lookup by account Id. It is rebuilt from _accounts after loading and then extended by
        /// GetAccountForLine and OnAccountChanged.
        /// </summary>
        private Dictionary<Guid, GetAccount> _accountCache = new();

        /// <summary>
        /// OnInitializedAsync sets at most one of these two, based on the runtime type of
        /// JournalEntry. If JournalEntry is neither type, both stay null and Save reports invalid
        /// data.
        /// </summary>
        private CreateJournalEntry? _createModel;
        private UpdateJournalEntry? _updateModel;
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? UserAttributes { get; set; }

        /// <summary>
        /// Falls back to a new empty list when no model is set, so totals come out as zero and
        /// validation sees zero lines instead of null.
        /// </summary>
        private List<JournalEntryLineDto>? GetLines()
        {
            return _createModel?.Lines ?? _updateModel?.Lines ?? new List<JournalEntryLineDto>();
        }

        /// <summary>
        /// Unlike GetLines, this returns null when no model is set, so AddLine and RemoveLine do
        /// nothing instead of editing a list that is thrown away.
        /// </summary>
        private List<JournalEntryLineDto>? GetEditableLines()
        {
            return _createModel?.Lines ?? _updateModel?.Lines;
        }

        private decimal TotalDebit => GetLines()?.Sum(l => l.DebitAmount) ?? 0;
        private decimal TotalCredit => GetLines()?.Sum(l => l.CreditAmount) ?? 0;
        /// <summary>
        /// Balanced means the difference is under one cent. Debit 100.00 against credit 99.995
        /// gives 0.005, which is balanced; against 99.99 the difference is 0.01, which is not.
        /// </summary>
        private bool IsBalanced => Math.Abs(TotalDebit - TotalCredit) < 0.01m;

        protected override async Task OnInitializedAsync()
        {
            // Determine which model we're working with
            if (JournalEntry is CreateJournalEntry createModel)
            {
                _createModel = createModel;
                // A null or empty line list is replaced with a new one on the passed object
                // itself. The caller's object therefore holds the same list this dialog edits.
                if (createModel.Lines == null || !createModel.Lines.Any())
                {
                    createModel.Lines = new List<JournalEntryLineDto>();
                }
            }
            else if (JournalEntry is UpdateJournalEntry updateModel)
            {
                _updateModel = updateModel;
                if (updateModel.Lines == null || !updateModel.Lines.Any())
                {
                    updateModel.Lines = new List<JournalEntryLineDto>();
                }
            }

            // Until this finishes, searches return nothing and GetAccountForLine finds no
            // accounts.
            await LoadAccounts();
        }

        private async Task LoadAccounts()
        {
            try
            {
                // This gets all accounts as a flat list
                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<AccountListItem>>>>("api/account/ViewAccountList?isActive=true");
                // A failed or empty response leaves the account list as it was without any
                // message; only an exception shows the warning.
                if (response?.IsSuccess == true)
                {
                    if (response.Data?.Items != null)
                    {
                        _accounts = response.Data.Items.Select(a => new GetAccount
                        {
                            Id = a.Id,
                            Code = a.Code,
                            Name = a.Name,
                            Type = a.Type,
                            TypeName = a.TypeName
                        }).ToList();

                        // Duplicate Ids would make ToDictionary throw. The catch would show that
                        // as a loading warning, with _accounts already replaced and the cache left
                        // unchanged.
                        _accountCache = _accounts.ToDictionary(a => a.Id, a => a);
                    }
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error loading accounts: {ex.Message}", Severity.Warning);
            }
        }

        /// <summary>
        /// Cancellation is checked once, before filtering; a cancelled search returns an empty
        /// list. Name and code matches ignore case, and the Where result is evaluated lazily by the
        /// caller.
        /// </summary>
        private async Task<IEnumerable<GetAccount>> SearchAccounts(string value, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // If search is empty, return all accounts
                if (string.IsNullOrEmpty(value))
                    return _accounts;

                // Filter by name or code
                return _accounts.Where(a =>
                    a.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase) ||
                    a.Code.Contains(value, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (OperationCanceledException)
            {
                return new List<GetAccount>();
            }
        }

        private GetAccount? GetAccountForLine(JournalEntryLineDto line)
        {
            // Guid.Empty marks a line with no account chosen yet.
            if (line.AccountId == Guid.Empty)
                return null;

            if (_accountCache.TryGetValue(line.AccountId, out var account))
                return account;

            // If not in cache, check in _accounts list
            var accountFromList = _accounts.FirstOrDefault(a => a.Id == line.AccountId);
            if (accountFromList != null)
            {
                // A hit found only in the list is added to the cache so later lookups skip the
                // linear scan.
                _accountCache[line.AccountId] = accountFromList;
            }

            return accountFromList;
        }

        private void OnAccountChanged(JournalEntryLineDto line, GetAccount? account)
        {
            // A cleared selection (null) leaves the line's current account in place.
            if (account != null)
            {
                line.AccountId = account.Id;
                line.AccountName = account.Name;
                line.AccountCode = account.Code;

                // Update cache
                _accountCache[account.Id] = account;

                // Force UI update
                StateHasChanged();
            }
        }

        private void OnDebitChanged(JournalEntryLineDto line, decimal value)
        {
            line.DebitAmount = value;
            OnAmountChanged(line);
        }

        private void OnCreditChanged(JournalEntryLineDto line, decimal value)
        {
            line.CreditAmount = value;
            OnAmountChanged(line);
        }

        /// <summary>
        /// A line may hold only one side. When both are positive, the larger side is kept and the
        /// other set to zero: debit 50 and credit 30 keeps the debit, debit 20 and credit 30 keeps
        /// the credit, and equal amounts keep the debit.
        /// </summary>
        private void OnAmountChanged(JournalEntryLineDto line)
        {
            // Ensure only one side has an amount
            if (line.DebitAmount > 0 && line.CreditAmount > 0)
            {
                if (line.DebitAmount >= line.CreditAmount)
                    line.CreditAmount = 0;
                else
                    line.DebitAmount = 0;
            }

            StateHasChanged();
        }

        private void OnEntryDateChanged(DateTime? value)
        {
            // A cleared date falls back to BusinessClock.Today instead of leaving the entry
            // without a date.
            var dateValue = value ?? Domain.BusinessClock.Today;

            if (_createModel != null)
                _createModel.EntryDate = dateValue;
            else if (_updateModel != null)
                _updateModel.EntryDate = dateValue;
        }

        private void AddLine()
        {
            var lines = GetEditableLines();
            if (lines == null) return;

            // The new line has no account and no amount, so Save rejects it until both are filled
            // in.
            lines.Add(new JournalEntryLineDto
            {
                AccountId = Guid.Empty,
                DebitAmount = 0,
                CreditAmount = 0
            });

            StateHasChanged();
        }

        private void RemoveLine(JournalEntryLineDto line)
        {
            var lines = GetEditableLines();
            lines?.Remove(line);
            StateHasChanged();
        }

        private async Task Save()
        {
            // Checks run in order and stop at the first failure. Two blank lines total 0 = 0 and
            // pass the balance check, then fail on the missing account.
            if (!IsBalanced)
            {
                Snackbar.Add("Journal entry is not balanced. Total debits must equal total credits.", Severity.Error);
                return;
            }

            // Validate that we have at least 2 lines
            var lines = GetLines();
            if (lines == null || lines.Count < 2)
            {
                Snackbar.Add("At least 2 line items are required", Severity.Error);
                return;
            }

            // Validate each line has an account and an amount
            foreach (var line in lines)
            {
                if (line.AccountId == Guid.Empty)
                {
                    Snackbar.Add("Please select an account for all lines", Severity.Error);
                    return;
                }

                // A line with zero on both sides is rejected, so every line must carry a non-zero
                // amount.
                if (line.DebitAmount == 0 && line.CreditAmount == 0)
                {
                    Snackbar.Add("Each line must have either a debit or credit amount", Severity.Error);
                    return;
                }

                if (line.DebitAmount > 0 && line.CreditAmount > 0)
                {
                    Snackbar.Add("Each line can have either debit OR credit, not both", Severity.Error);
                    return;
                }
            }

            IsSaving = true;
            try
            {
                ResponseModel<object>? response;

                // PUT is used only when IsEdit is set and an update model exists; otherwise a
                // create model is POSTed.
                if (IsEdit && _updateModel != null)
                {
                    response = await ApiService.PutAsync<ResponseModel<object>>("api/journalentry/EditJournalEntry", _updateModel);
                }
                else if (_createModel != null)
                {
                    response = await ApiService.PostAsync<ResponseModel<object>>("api/journalentry/AddJournalEntry", _createModel);
                }
                else
                {
                    // Returning here still runs the finally block, so IsSaving is cleared.
                    Snackbar.Add("Invalid journal entry data", Severity.Error);
                    return;
                }

                if (response?.IsSuccess == true)
                {
                    Snackbar.Add(IsEdit ? "Journal entry updated successfully" : "Journal entry created successfully", Severity.Success);
                    // Closing with Ok(true) tells the opener the save succeeded; on failure the
                    // dialog stays open so the user can correct and retry.
                    MudDialog.Close(DialogResult.Ok(true));
                }
                else
                {
                    // Shows the server's message when there is one, otherwise a generic failure
                    // text.
                    Snackbar.Add(response?.Message ?? "Operation failed", Severity.Error);
                }
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Closes the dialog as cancelled; any line edits already made stay in the passed model's
        /// list.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// N2 uses the current culture with two decimals and group separators, for example 1234.5
        /// becomes "1,234.50" under en-US.
        /// </summary>
        private string FormatAmount(decimal amount) => amount.ToString("N2");
    }
}
