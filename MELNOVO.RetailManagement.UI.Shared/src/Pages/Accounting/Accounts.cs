/*
 * Shows a paged, filterable list of accounts from the API and lets the user view, add, edit and
 * delete them through dialogs. The search box and the type and status selects write into shared
 * fields, reset the page to 1 and call LoadAccounts, which builds the query string from those
 * fields and stores the result in _accounts. Add, edit and delete reload the list only when they
 * succeed or are confirmed. BuildRenderTree draws the same _accounts twice, as a card list for
 * small screens and a table for wider ones, and adds a pager that feeds page changes back into
 * LoadAccounts.
 */
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    /// <summary>
    /// Both Authorize attributes apply, so the route needs an authenticated user who also satisfies
    /// the AccountFeature.View policy.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AccountFeature.View")]
    [Route("/accounts")]
    public class Accounts : BaseComponent, IDisposable
    {
        /// <summary>
        /// Markup handed to SecureIconButton as its Icon parameter in the desktop table; the edit
        /// and delete constants below are used the same way.
        /// </summary>
        private const string ViewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4.5C7 4.5 2.73 7.61 1 12c1.73 4.39 6 7.5 11 7.5s9.27-3.11 11-7.5c-1.73-4.39-6-7.5-11-7.5zM12 17c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5zm0-8c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// The null! initialisers only silence nullable warnings, because Blazor sets Inject
        /// properties before OnInitializedAsync runs.
        /// </summary>
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IMapper Mapper { get; set; } = null!;

        /// <summary>
        /// Null until the first load finishes, and nothing below the progress bar renders while it
        /// is null. After a failed load it holds an empty result, so the empty-state card appears
        /// instead of stale rows.
        /// </summary>
        private PagedResult<List<AccountListItem>>? _accounts;
        private string? _searchTerm;
        private AccountType? _selectedAccountType;
        /// <summary>
        /// One-based page number sent as the page query value. Every filter or search change sets
        /// it back to 1, while the pager sets it to the chosen page.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Starts as true, so the first request asks only for active accounts. Null leaves isActive
        /// out of the query, which returns both active and inactive accounts.
        /// </summary>
        private bool? _selectedIsActive = true;

        protected override async Task OnInitializedAsync()
        {
            await LoadAccounts();
        }

        /// <summary>
        /// Builds the query from the current fields on every call, so callers only set fields and
        /// then call this. Example: page 2, search "cash &amp; bank", type Asset and status true
        /// give
        /// page=2&amp;size=20&amp;searchTerm=cash%20%26%20bank&amp;accountType=Asset&amp;isActive=True.
        /// Bool interpolation produces "True", and the enum produces its name. Page size is fixed
        /// at 20.
        /// </summary>
        private async Task LoadAccounts()
        {
            // The work runs through the base class's RunBusy. While IsBusy is set, the render
            // shows the progress bar and hides the list.
            await RunBusy(async () =>
            {
                try
                {
                    var queryString = $"page={_currentPage}&size=20";
                    
                    // A blank or whitespace-only term sends no searchTerm at all. EscapeDataString
                    // keeps characters such as & or # from breaking the query.
                    if (!string.IsNullOrWhiteSpace(_searchTerm))
                        queryString += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";
                    
                    if (_selectedAccountType.HasValue)
                        queryString += $"&accountType={_selectedAccountType.Value}";
                    
                    if (_selectedIsActive.HasValue)
                        queryString += $"&isActive={_selectedIsActive.Value}";

                    var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<AccountListItem>>>>($"api/account/ViewAccountList?{queryString}");

                    // A null response, IsSuccess false, or missing Data all count as failure. The
                    // server message is shown when there is one, otherwise the fixed text.
                    if (response?.IsSuccess == true && response.Data != null)
                    {
                        _accounts = response.Data;
                    }
                    else
                    {
                        ShowError(response?.Message ?? "Failed to load accounts");
                        // Replacing the result with an empty list makes the render show "No
                        // accounts found" rather than rows from an earlier filter.
                        _accounts = new PagedResult<List<AccountListItem>> { Items = new List<AccountListItem>() };
                    }
                }
                catch (Exception ex)
                {
                    ShowError($"Error loading accounts: {ex.Message}");
                    _accounts = new PagedResult<List<AccountListItem>> { Items = new List<AccountListItem>() };
                }
            });
        }

        /// <summary>
        /// Bound to the pager's SelectedChanged. The search term and filters stay as they are, and
        /// only the page moves.
        /// </summary>
        private async Task OnPageChanged(int page)
        {
            _currentPage = page;
            await LoadAccounts();
        }

        private async Task OnSearchChanged(KeyboardEventArgs e)
        {
            // Reloads on Enter. Clearing the box is handled by OnSearchInput, which brings back
            // the unfiltered list without pressing Enter.
            if (e.Key == "Enter")
            {
                // Back to page 1 because a narrower search may have fewer pages than the page the
                // user was on.
                _currentPage = 1;
                await LoadAccounts();
            }
        }

        /// <summary>
        /// Reloads only when the box goes from holding text to blank. Typing "a" into an empty box
        /// does not reload, and deleting that "a" again does. Typing spaces into an empty box never
        /// reloads, since both states count as blank.
        /// </summary>
        private async Task OnSearchInput(ChangeEventArgs e)
        {
            // Taken before the field is overwritten, because the transition test needs the
            // previous term.
            var wasBlank = string.IsNullOrWhiteSpace(_searchTerm);
            _searchTerm = e.Value?.ToString();
            if (!wasBlank && string.IsNullOrWhiteSpace(_searchTerm))
            {
                _currentPage = 1;
                await LoadAccounts();
            }
        }

        /// <summary>
        /// Shared step for the type and status selects: reset to the first page, then reload with
        /// all current filters.
        /// </summary>
        private async Task OnFilterChanged()
        {
            _currentPage = 1;
            await LoadAccounts();
        }

        private async Task OnAccountTypeChanged(AccountType? value)
        {
            _selectedAccountType = value;
            await OnFilterChanged();
        }

        private async Task OnStatusChanged(bool? value)
        {
            _selectedIsActive = value;
            await OnFilterChanged();
        }

        /// <summary>
        /// The placeholder option has an empty value, which becomes null and clears the type
        /// filter. A value that fails Enum.TryParse also becomes null, so a bad value widens the
        /// list rather than throwing.
        /// </summary>
        private async Task OnAccountTypeSelectChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            AccountType? typedValue = null;

            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value, out AccountType parsed))
            {
                typedValue = parsed;
            }

            await OnAccountTypeChanged(typedValue);
        }

        /// <summary>
        /// Only the exact lowercase strings written by the status options map to true or false. The
        /// empty placeholder, or anything else, becomes null, which drops the isActive parameter.
        /// </summary>
        private async Task OnStatusSelectChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            bool? newValue = value switch
            {
                "true" => true,
                "false" => false,
                _ => null
            };

            await OnStatusChanged(newValue);
        }

        private async Task OpenAddDialog()
        {
            // IsEdit false plus a fresh CreateAccount tells AccountDialog to create rather than
            // update.
            var parameters = new DialogParameters<AccountDialog>
            {
                { x => x.IsEdit, false },
                { x => x.Account, new CreateAccount() }
            };

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<AccountDialog>("Add Account", parameters, options);
            // Awaiting Result keeps this method waiting until the dialog closes. The list reloads
            // only when it closed without cancelling, so a cancelled dialog costs no request.
            var result = await dialog.Result;

            if (result != null && !result.Canceled)
            {
                await LoadAccounts();
            }
        }

        /// <summary>
        /// Fetches the full detail by id instead of using the list row, because the dialog takes a
        /// GetAccount. The dialog is read-only, so its result is not awaited and the list is not
        /// reloaded. This call is not wrapped in RunBusy or a try block.
        /// </summary>
        private async Task ViewAccount(Guid id)
        {
            var response = await ApiService.GetAsync<ResponseModel<GetAccount>>($"api/account/ViewAccountDetail/{id}");

            if (response?.IsSuccess == true && response.Data != null)
            {
                var parameters = new DialogParameters<AccountViewDialog>
                {
                    { x => x.Account, response.Data }
                };

                var options = new DialogOptions
                {
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    CloseButton = true
                };

                await DialogService.ShowAsync<AccountViewDialog>("View Account", parameters, options);
            }
            else
            {
                ShowError("Failed to load account details");
            }
        }

        private async Task OpenEditDialog(AccountListItem account)
        {
            // The edit form is filled from a fresh detail fetch instead of the list row, so it
            // works on the server's current data.
            var response = await ApiService.GetAsync<ResponseModel<GetAccount>>($"api/account/ViewAccountDetail/{account.Id}");

            if (response?.IsSuccess == true && response.Data != null)
            {
                // AutoMapper converts the detail into the UpdateAccount model using whatever
                // mapping is registered for that pair. Edit sends IsEdit true with this model,
                // while add sends false with a new CreateAccount.
                var updateModel = Mapper.Map<UpdateAccount>(response.Data);

                var parameters = new DialogParameters<AccountDialog>
                {
                    { x => x.IsEdit, true },
                    { x => x.Account, updateModel }
                };

                var options = new DialogOptions
                {
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true
                };

                var dialog = await DialogService.ShowAsync<AccountDialog>("Edit Account", parameters, options);
                var result = await dialog.Result;

                if (result != null && !result.Canceled)
                {
                    await LoadAccounts();
                }
            }
            else
            {
                ShowError("Failed to load account details");
            }
        }

        private async Task DeleteAccount(Guid id, string name)
        {
            // ShowMessageBox returns a nullable bool, and closing the box without choosing a
            // button does not give true. Only an explicit Delete click goes on to call the API.
            var confirmed = await DialogService.ShowMessageBox(
                "Delete Account",
                $"Are you sure you want to delete account '{name}'?",
                yesText: "Delete",
                cancelText: "Cancel");

            if (confirmed == true)
            {
                await RunBusy(async () =>
                {
                    try
                    {
                        // The id goes in the URL path. The name is used only in the confirmation
                        // text.
                        var response = await ApiService.DeleteAsync<ResponseModel<object>>($"api/account/DeleteAccount/{id}");
                        
                        if (response?.IsSuccess == true)
                        {
                            ShowSuccess("Account deleted successfully");
                            // Reloads only after a successful delete, keeping the current page and
                            // filters. A failure leaves the list untouched and shows the server
                            // message or the fixed text.
                            await LoadAccounts();
                        }
                        else
                        {
                            ShowError(response?.Message ?? "Failed to delete account");
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowError($"Error deleting account: {ex.Message}");
                    }
                });
            }
        }

        private Color GetAccountTypeColor(AccountType type)
        {
            return type switch
            {
                AccountType.Asset => Color.Success,
                AccountType.Liability => Color.Warning,
                AccountType.Income => Color.Info,
                AccountType.Expense => Color.Primary,
                AccountType.Equity => Color.Error,
                _ => Color.Default
            };
        }

        /// <summary>
        /// Uses "N2", which gives two decimals with group separators in the current culture: 1234.5
        /// becomes "1,234.50" under en-US. Both the card list and the table format balances through
        /// here.
        /// </summary>
        private string FormatAmount(decimal amount)
        {
            return amount.ToString("N2");
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The render tree is written by hand, and the sequence numbers are what Blazor's diff uses
        /// to match frames between renders. Numbers repeat inside loops by design. New frames need
        /// numbers that do not clash and that rise in code order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab text, which differs in case from the visible heading
            // below.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Chart of Accounts")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card p-3 module-shell");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
            builder.AddMarkupContent(8, "<h6 class=\"mb-0 font-weight-medium\">Chart Of Accounts</h6>");
            // The add button passes the AccountFeature.Add permission name to SecureButton. Its
            // content holds both an icon span and a text span, and the mobile-only and
            // desktop-only classes decide which one shows.
            builder.OpenComponent<SecureButton>(9);
            builder.AddComponentParameter(10, "Permission", "AccountFeature.Add");
            builder.AddComponentParameter(11, "ButtonClass", "btn btn-primary btn-sm mobile-fixed-button");
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDialog));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(14, "<span class=\"material-symbols-outlined mobile-only\" style=\"font-size: 22px;\">add</span>");
                content.AddMarkupContent(15, "<span class=\"desktop-only\">Add Account</span>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "sales-list-filter-toolbar mb-2");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "row g-2 align-items-center");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "col-12 col-md-6 col-lg-5");
            // InputText takes a ValueExpression that points at the bound field, alongside Value
            // and ValueChanged.
            Expression<Func<string?>> searchExpression = () => _searchTerm;
            builder.OpenComponent<InputText>(23);
            // InputText is a component, so onkeydown and oninput go in as extra parameters.
            // InputText passes unmatched attributes through to the rendered input element.
            builder.AddComponentParameter(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchChanged));
            builder.AddComponentParameter(25, "placeholder", "Search accounts...");
            builder.AddComponentParameter(26, "class", "form-control form-control-sm");
            builder.AddComponentParameter(27, "Value", _searchTerm);
            // The change event only stores the term. Reloading is left to the keydown and input
            // handlers.
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _searchTerm = value; }));
            builder.AddComponentParameter(29, "ValueExpression", searchExpression);
            // Stores the term on every input, so it is current before the Enter keydown.
            builder.AddComponentParameter(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-6 col-md-3");
            builder.OpenElement(33, "select");
            builder.AddAttribute(34, "class", "form-select form-select-sm w-100");
            // The select has no bound value. Its onchange handler alone copies the choice into
            // _selectedAccountType and reloads.
            builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAccountTypeSelectChanged));
            builder.OpenElement(36, "option");
            // The value attribute is empty, which OnAccountTypeSelectChanged turns into null,
            // meaning no type filter.
            builder.AddAttribute(37, "value");
            builder.AddContent(38, "Account Type");
            builder.CloseElement();
            // One option per AccountType member in declaration order. The option text is the
            // member name, the same form Enum.TryParse reads back.
            foreach (var accountType in Enum.GetValues<AccountType>())
            {
                builder.OpenElement(39, "option");
                builder.AddAttribute(40, "value", accountType);
                builder.AddContent(41, accountType.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col-6 col-md-3");
            builder.OpenElement(45, "select");
            builder.AddAttribute(46, "class", "form-select form-select-sm w-100");
            builder.AddAttribute(47, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnStatusSelectChanged));
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value");
            builder.AddContent(50, "Status");
            builder.CloseElement();
            builder.OpenElement(52, "option");
            // These lowercase strings are the exact cases matched by the switch in
            // OnStatusSelectChanged.
            builder.AddAttribute(53, "value", "true");
            builder.AddContent(54, "Active");
            builder.CloseElement();
            builder.OpenElement(56, "option");
            builder.AddAttribute(57, "value", "false");
            builder.AddContent(58, "Inactive");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // During any RunBusy work only the bar renders here. The list branch below also checks
            // IsBusy, so the two never show together.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(59);
                builder.AddComponentParameter(60, "Color", Color.Primary);
                builder.AddComponentParameter(61, "Indeterminate", true);
                builder.AddComponentParameter(62, "Class", "my-2");
                builder.CloseComponent();
            }

            if (!IsBusy && _accounts != null)
            {
                // A null Items list and an empty one are both treated as no results and drop to
                // the empty-state card.
                if (_accounts.Items != null && _accounts.Items.Count > 0)
                {
                    // The card list is hidden from the md breakpoint up, and the table further
                    // down is hidden below it. Both are built from the same items every render,
                    // and CSS picks which one shows.
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "d-md-none record-card-list mt-2");
                    foreach (var account in _accounts.Items)
                    {
                        builder.OpenComponent<RmListRow>(65);
                        builder.AddComponentParameter(66, "Title", account.Name);
                        builder.AddComponentParameter(67, "Subtitle", account.Code + " · " + account.TypeName);
                        // A null Meta hides the parent line when ParentName is null, empty or
                        // whitespace.
                        builder.AddComponentParameter(68, "Meta", string.IsNullOrWhiteSpace(account.ParentName) ? null : "Under " + account.ParentName);
                        // An opening balance of exactly zero passes a null Amount, so no amount
                        // shows. The chip then shows Active or Inactive instead of the balance
                        // type. Example: a balance of 0 on an active account shows chip "Active",
                        // while a balance of 500 shows the formatted amount and the
                        // OpeningBalanceType text.
                        builder.AddComponentParameter(69, "Amount", account.OpeningBalance == 0m ? null : FormatAmount(account.OpeningBalance));
                        builder.AddComponentParameter(70, "AmountTitle", $"Opening balance ({account.OpeningBalanceType})");
                        builder.AddComponentParameter(71, "Chip", account.OpeningBalance == 0m ? (account.IsActive ? "Active" : "Inactive") : $"{account.OpeningBalanceType}");
                        builder.AddComponentParameter(72, "ChipClass", account.IsActive ? "status-badge-paid" : "status-badge-draft");
                        builder.AddComponentParameter(73, "Accent", account.IsActive ? "#2e7d32" : "#9e9e9e");
                        builder.AddComponentParameter(74, "ActionsTitle", "Account actions");
                        // Each foreach iteration gets its own account variable, so each card's
                        // lambdas open the account of that card and not the last one in the loop.
                        builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, () => ViewAccount(account.Id)));
                        builder.AddAttribute(76, "Actions", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<SecureButton>(77);
                            actions.AddComponentParameter(78, "Permission", "AccountFeature.View");
                            actions.AddComponentParameter(79, "ButtonClass", "rm-overflow-menu-action");
                            actions.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewAccount(account.Id)));
                            actions.AddComponentParameter(81, "Title", "View");
                            actions.AddAttribute(82, "ChildContent", (RenderFragment)(content =>
                            {
                                content.AddMarkupContent(83, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--primary\"><span class=\"material-symbols-outlined\">visibility</span></span>");
                                content.AddMarkupContent(84, "<span>View</span>");
                            }));
                            actions.CloseComponent();

                            // On the card list, system accounts get only the View action. The
                            // table instead renders Edit and Delete for them but disables those
                            // buttons.
                            if (!account.IsSystemAccount)
                            {
                                actions.OpenComponent<SecureButton>(85);
                                actions.AddComponentParameter(86, "Permission", "AccountFeature.Edit");
                                actions.AddComponentParameter(87, "ButtonClass", "rm-overflow-menu-action");
                                actions.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialog(account)));
                                actions.AddComponentParameter(89, "Title", "Edit");
                                actions.AddAttribute(90, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.AddMarkupContent(91, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">edit</span></span>");
                                    content.AddMarkupContent(92, "<span>Edit</span>");
                                }));
                                actions.CloseComponent();

                                actions.OpenComponent<SecureButton>(94);
                                actions.AddComponentParameter(95, "Permission", "AccountFeature.Delete");
                                actions.AddComponentParameter(96, "ButtonClass", "rm-overflow-menu-action");
                                actions.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAccount(account.Id, account.Name)));
                                actions.AddComponentParameter(98, "Title", "Delete");
                                actions.AddAttribute(99, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.AddMarkupContent(100, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--danger\"><span class=\"material-symbols-outlined\">delete</span></span>");
                                    content.AddMarkupContent(101, "<span>Delete</span>");
                                }));
                                actions.CloseComponent();
                            }
                        }));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();

                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "d-none d-md-block");
                    builder.OpenElement(104, "table");
                    builder.AddAttribute(105, "class", "table rm-table rm-table--accounts mt-2 mb-0");
                    // The header is static markup whose column order must match the seven cells
                    // added per row below.
                    builder.AddMarkupContent(106, "<thead><tr><th>Code</th><th>Name</th><th>Type</th><th>Parent</th><th class=\"text-end\">Opening Balance</th><th>Status</th><th>Actions</th></tr></thead>");
                    builder.OpenElement(107, "tbody");
                    foreach (var account in _accounts.Items)
                    {
                        builder.OpenElement(108, "tr");

                        builder.OpenElement(109, "td");
                        builder.AddAttribute(110, "data-label", "Code");
                        builder.AddAttribute(111, "class", "rm-cell-primary");
                        builder.OpenElement(112, "div");
                        builder.AddAttribute(113, "class", "rm-cell-title");
                        builder.AddContent(114, account.Code);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(116, "td");
                        builder.AddAttribute(117, "data-label", "Name");
                        builder.AddAttribute(118, "class", "rm-cell-name");
                        builder.AddContent(119, account.Name);
                        builder.CloseElement();

                        builder.OpenElement(121, "td");
                        builder.AddAttribute(122, "data-label", "Type");
                        builder.AddAttribute(123, "class", "rm-cell-type");
                        builder.OpenElement(124, "span");
                        builder.AddAttribute(125, "class", "status-badge status-badge-partial");
                        builder.AddContent(126, account.TypeName);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(128, "td");
                        builder.AddAttribute(129, "data-label", "Parent");
                        builder.AddAttribute(130, "class", "rm-cell-parent");
                        builder.OpenElement(131, "span");
                        builder.AddAttribute(132, "class", "rm-cell-subtitle");
                        // A null parent shows as "-". Unlike the card list, an empty or whitespace
                        // name is printed as it is.
                        builder.AddContent(133, account.ParentName ?? "-");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(135, "td");
                        builder.AddAttribute(136, "data-label", "Opening Balance");
                        builder.AddAttribute(137, "class", "rm-cell-amount rm-cell-opening");
                        // Always shows the amount, even zero, followed by the balance type in
                        // parentheses. For example, 1500 renders as "1,500.00" followed by the
                        // type in brackets.
                        builder.AddContent(138, FormatAmount(account.OpeningBalance));
                        builder.AddContent(139, " (");
                        builder.AddContent(140, account.OpeningBalanceType.ToString());
                        builder.AddMarkupContent(141, ")");
                        builder.CloseElement();

                        builder.OpenElement(143, "td");
                        builder.AddAttribute(144, "data-label", "Status");
                        builder.AddAttribute(145, "class", "rm-cell-status");
                        builder.OpenElement(146, "span");
                        builder.AddAttribute(147, "class", "status-badge " + (account.IsActive ? "status-badge-paid" : "status-badge-draft"));
                        builder.AddContent(148, account.IsActive ? "Active" : "Inactive");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(150, "td");
                        builder.AddAttribute(151, "data-label", "Actions");
                        builder.AddAttribute(152, "class", "rm-cell-actions");
                        builder.OpenElement(153, "div");
                        builder.AddAttribute(154, "class", "rm-row-actions");

                        builder.OpenComponent<SecureIconButton>(155);
                        builder.AddComponentParameter(156, "Permission", "AccountFeature.View");
                        builder.AddComponentParameter(157, "Icon", ViewIcon);
                        builder.AddComponentParameter(158, "Size", Size.Small);
                        builder.AddComponentParameter(159, "Color", Color.Info);
                        builder.AddComponentParameter(160, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewAccount(account.Id)));
                        builder.AddComponentParameter(161, "Title", "View");
                        builder.AddComponentParameter(162, "Style", "padding: 4px;");
                        builder.CloseComponent();

                        builder.OpenComponent<SecureIconButton>(164);
                        builder.AddComponentParameter(165, "Permission", "AccountFeature.Edit");
                        builder.AddComponentParameter(166, "Icon", EditIcon);
                        builder.AddComponentParameter(167, "Size", Size.Small);
                        builder.AddComponentParameter(168, "Color", Color.Info);
                        builder.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialog(account)));
                        builder.AddComponentParameter(170, "Title", "Edit");
                        // System accounts keep the Edit and Delete buttons in place but disabled,
                        // so the action columns stay aligned.
                        builder.AddComponentParameter(171, "Disabled", account.IsSystemAccount);
                        builder.AddComponentParameter(172, "Style", "padding: 4px;");
                        builder.CloseComponent();

                        builder.OpenComponent<SecureIconButton>(174);
                        builder.AddComponentParameter(175, "Permission", "AccountFeature.Delete");
                        builder.AddComponentParameter(176, "Icon", DeleteIcon);
                        builder.AddComponentParameter(177, "Size", Size.Small);
                        builder.AddComponentParameter(178, "Color", Color.Error);
                        builder.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAccount(account.Id, account.Name)));
                        builder.AddComponentParameter(180, "Title", "Delete");
                        builder.AddComponentParameter(181, "Disabled", account.IsSystemAccount);
                        builder.AddComponentParameter(182, "Style", "padding: 4px;");
                        builder.CloseComponent();

                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // The pager fragment runs later than this line and captures a local copy. It
                    // therefore draws the result seen in this render even if _accounts is
                    // reassigned first, and the compiler knows the value is not null inside the
                    // lambda.
                    var accounts = _accounts;
                    builder.OpenComponent<MudStack>(183);
                    builder.AddComponentParameter(184, "Row", true);
                    builder.AddComponentParameter(185, "Justify", (Justify?)Justify.SpaceBetween);
                    builder.AddComponentParameter(186, "AlignItems", (AlignItems?)AlignItems.Center);
                    builder.AddComponentParameter(187, "Class", "mt-2");
                    builder.AddComponentParameter(188, "Spacing", 2);
                    builder.AddAttribute(189, "ChildContent", (RenderFragment)(pager =>
                    {
                        // The last row number is the smaller of Page*PageSize and TotalCount.
                        // Example: page 3, size 20, total 47 gives 60, which is more than 47, so
                        // it shows 47. The first number is (3-1)*20+1 = 41, giving "Showing 41 -
                        // 47 of 47".
                        var lastShown = accounts.Page * accounts.PageSize > accounts.TotalCount
                            ? accounts.TotalCount
                            : accounts.Page * accounts.PageSize;

                        pager.OpenElement(190, "span");
                        pager.AddAttribute(191, "class", "text-muted");
                        pager.AddAttribute(192, "style", "font-size: 0.75rem;");
                        pager.AddMarkupContent(193, "Showing ");
                        pager.AddContent(194, (accounts.Page - 1) * accounts.PageSize + 1);
                        pager.AddMarkupContent(195, " - ");
                        pager.AddContent(196, lastShown);
                        pager.AddMarkupContent(197, " of ");
                        pager.AddContent(198, accounts.TotalCount);
                        pager.CloseElement();

                        pager.OpenComponent<MudPagination>(200);
                        // Count and Selected come from the server's response rather than
                        // _currentPage, so the pager shows the page the API actually returned.
                        pager.AddComponentParameter(201, "Count", accounts.TotalPages);
                        pager.AddComponentParameter(202, "Selected", accounts.Page);
                        pager.AddComponentParameter(203, "BoundaryCount", 1);
                        pager.AddComponentParameter(204, "Size", Size.Small);
                        pager.AddComponentParameter(205, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                        pager.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    // Also shown after a failed load, because failures leave an empty list rather
                    // than a null one.
                    builder.AddMarkupContent(206, "<div class=\"card p-4 text-center border-0\" style=\"min-height: 200px;\"><span class=\"material-symbols-outlined mb-2 text-secondary\" style=\"font-size: 48px;\">account_balance</span><div class=\"text-muted\">No accounts found</div><div class=\"text-muted mt-1 small\">Create your first account to get started</div></div>");
                }
            }

            // Closes the outer card div opened at the start of the page markup.
            builder.CloseElement();
        }
    }
}
