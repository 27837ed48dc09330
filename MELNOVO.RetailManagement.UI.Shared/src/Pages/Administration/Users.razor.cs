/*
 * Shows an admin list of users. It fetches stores, roles and subscription details from the API at
 * the same time, then fetches users. The whole user list stays in memory and is filtered by search
 * text, role and store on the client, then cut into 20-row pages. Each filter or page change
 * updates the state fields and re-runs ApplyFilters, which recomputes the counts and the visible
 * slice. Search typing is debounced with a one-shot timer whose callback returns to the renderer
 * through InvokeAsync, and Dispose releases that timer. Deleting a user or adding one through the
 * dialog reloads the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.Common.Domain.Auth;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Administration
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "UserFeature.View")]
    [Route("/admin/users")]
    public partial class Users : BaseComponent, IDisposable
    {
        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IConfiguration Configuration { get; set; } = default!;

        /// <summary>
        /// _users holds every fetched user; _pagedUsers is only the slice for the current page, and
        /// ApplyFilters rebuilds it from _users.
        /// </summary>
        private List<UserResponse> _users = new();
        private List<UserResponse> _pagedUsers = new();
        private List<GetStore> _stores = new();
        private List<string> _availableRoles = new();
        private UserResponse? _selectedUser;
        private SubscriptionDetailsResponse? _subscriptionDetails;
        /// <summary>
        /// The desktop and mobile detail views keep separate tab fields, and each is reset to
        /// "profile" when a user is picked.
        /// </summary>
        private string _detailsTab = "profile";
        private bool _isMobileDetailOpen;
        private string _mobileDetailsTab = "profile";
        
        private string _searchTerm = string.Empty;
        /// <summary>
        /// Starts as an empty string, but the handlers set it to null; ApplyFilters treats both as
        /// no role filter.
        /// </summary>
        private string? _selectedRole = string.Empty;
        private Guid? _selectedStoreId;
        /// <summary>
        /// Page numbers start at 1; ApplyFilters pulls this back down when it exceeds the page
        /// count.
        /// </summary>
        private int _currentPage = 1;
        private int _totalPages = 1;
        private int _filteredCount;
        private const int PageSize = 20;

        // Timer for debounced search
        private System.Threading.Timer? _searchTimer;

        // Stat counts
        private int _adminCount;
        private int _uniqueStoreCount;

        protected override async Task OnInitializedAsync()
        {
            // Users load only after all three lookups finish, so _stores is filled before rows
            // need store names.
            await Task.WhenAll(
                LoadStores(),
                LoadRoles(),
                LoadSubscriptionDetails());

            await LoadUsers();
        }

        private async Task LoadStores()
        {
            // Only the first 100 stores are requested, so users in any other store show "—" from
            // GetStoreName.
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore>>>>("api/store/ViewStoreList?page=1&size=100");
            if (response?.IsSuccess == true)
            {
                if (response.Data?.Items != null)
                {
                    _stores = response.Data.Items;
                }
            }
        }

        private async Task LoadRoles()
        {
            var response = await ApiService.GetAsync<ResponseModel<List<RoleResponse>>>("api/role/ViewRoles");
            if (response?.IsSuccess == true && response.Data != null)
            {
                // Blank role names are dropped and duplicates removed before they fill the role
                // filter.
                _availableRoles = response.Data
                    .Select(x => x.RoleName)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct()
                    .ToList();
            }
            else
            {
                // Used when the role call fails or returns no data, so the filter still has
                // choices.
                _availableRoles = new List<string> { "User", "Staff", "StoreAdmin", "TenantAdmin", "SuperAdmin" };
            }
        }

        private async Task LoadSubscriptionDetails()
        {
            var response = await ApiService.GetAsync<ResponseModel<SubscriptionDetailsResponse>>("api/subscription/GetSubscriptionDetails");
            // On failure the field stays null and GetSubscriptionSummary returns "No
            // subscription".
            if (response?.IsSuccess == true)
            {
                _subscriptionDetails = response.Data;
            }
        }

        private async Task LoadUsers()
        {
            await RunBusy(async () =>
            {
                // Only the first 200 users are requested; search, paging and the stat counts all
                // work on this set alone.
                var response = await ApiService.GetAsync<ResponseModel<IReadOnlyList<UserResponse>>>("api/auth/ViewUserList?page=1&size=200");
                if (response?.IsSuccess == true && response.Data != null)
                {
                    _users = response.Data.ToList();
                    // A case-sensitive substring test, so "StoreAdmin", "TenantAdmin" and
                    // "SuperAdmin" all count; a user with several such roles is still counted
                    // once.
                    _adminCount = _users.Count(u => u.Roles?.Any(r => r.Contains("Admin")) == true);
                    // Counts distinct StoreId values, e.g. users in stores A, A and B give 2.
                    _uniqueStoreCount = _users.Select(u => u.StoreId).Distinct().Count();
                    ApplyFilters();
                }
                else
                {
                    _users = new();
                    ShowError(response?.Message ?? "Failed to load users");
                }
            });
        }

        private void ApplyFilters()
        {
            // The filters stack up lazily and run once when the list is built below.
            var filtered = _users.AsEnumerable();

            // Apply search term
            if (!string.IsNullOrWhiteSpace(_searchTerm))
            {
                // Case-insensitive substring match on name, email or phone; a null field never
                // matches.
                var term = _searchTerm.ToLowerInvariant();
                filtered = filtered.Where(u =>
                    u.FullName?.ToLowerInvariant().Contains(term) == true ||
                    u.Email?.ToLowerInvariant().Contains(term) == true ||
                    u.PhoneNumber?.ToLowerInvariant().Contains(term) == true);
            }

            // Apply role filter
            if (!string.IsNullOrWhiteSpace(_selectedRole))
            {
                // Exact, case-sensitive match against the user's role list.
                filtered = filtered.Where(u => u.Roles?.Contains(_selectedRole) == true);
            }

            // Apply store filter
            if (_selectedStoreId.HasValue)
            {
                filtered = filtered.Where(u => u.StoreId == _selectedStoreId.Value);
            }

            var filteredList = filtered.ToList();
            _filteredCount = filteredList.Count;
            // E.g. 45 matches give ceil(2.25) = 3 pages; 0 matches give 0, raised to 1 so page 1
            // stays valid.
            _totalPages = Math.Max(1, (int)Math.Ceiling(_filteredCount / (double)PageSize));

            // E.g. on page 3, a filter that leaves 25 users gives 2 pages, so the view moves to
            // page 2.
            if (_currentPage > _totalPages)
                _currentPage = _totalPages;

            // Page 2 skips 20 rows and takes the next 20.
            _pagedUsers = filteredList
                .Skip((_currentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();

            // Needed because this also runs from the debounced timer path, where no UI event
            // triggers a re-render.
            StateHasChanged();
        }

        private void SelectUser(UserResponse user)
        {
            _selectedUser = user;
            _detailsTab = "profile";
        }

        private void OpenMobileDetail(UserResponse user)
        {
            _selectedUser = user;
            _mobileDetailsTab = "profile";
            _isMobileDetailOpen = true;
        }

        private void CloseMobileDetail()
        {
            _isMobileDetailOpen = false;
        }

        private bool HasActiveFilters()
        {
            return !string.IsNullOrEmpty(_searchTerm) || !string.IsNullOrEmpty(_selectedRole) || _selectedStoreId.HasValue;
        }

        private string GetStoreName(Guid storeId)
        {
            // Linear lookup in the loaded stores; an unknown id gives an em dash.
            var store = _stores.FirstOrDefault(s => s.Id == storeId);
            return store?.StoreName ?? "—";
        }

        private string GetPhotoUrl(string? photoPath)
        {
            if (string.IsNullOrWhiteSpace(photoPath))
            {
                return string.Empty;
            }

            // Backslashes become forward slashes. A value starting with '/' skips the absolute-URI
            // check, because on Unix-style platforms Uri treats "/path" as an absolute file URI.
            var normalized = photoPath.Replace('\\', '/').Trim();
            if (!normalized.StartsWith('/') && Uri.TryCreate(normalized, UriKind.Absolute, out var absoluteUri))
            {
                return absoluteUri.ToString();
            }

            // Inline data URIs are returned unchanged.
            if (normalized.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                return normalized;
            }

            var apiBaseUrl = Configuration["ApiBaseUrl"]?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(apiBaseUrl))
            {
                // With no configured base, a relative path without a leading slash is returned.
                return normalized.TrimStart('/');
            }

            // E.g. "users/a.png" becomes "{ApiBaseUrl}/uploads/users/a.png".
            return apiBaseUrl + "/uploads/" + normalized.TrimStart('/');
        }

        private string GetSubscriptionSummary()
        {
            if (_subscriptionDetails == null)
            {
                return "No subscription";
            }

            var planName = string.IsNullOrWhiteSpace(_subscriptionDetails.PlanName) ? "No active plan" : _subscriptionDetails.PlanName;
            var status = string.IsNullOrWhiteSpace(_subscriptionDetails.Status) ? "unknown" : _subscriptionDetails.Status;
            // E.g. plan "Pro", status "active", 12 days gives "Pro | active | 12 days".
            return $"{planName} | {status} | {_subscriptionDetails.DaysRemaining} days";
        }

        private void OnSearchInput(ChangeEventArgs e)
        {
            _searchTerm = e.Value?.ToString() ?? string.Empty;
            
            // Dispose existing timer if any
            _searchTimer?.Dispose();
            
            // Create new timer with 500ms debounce
            _searchTimer = new System.Threading.Timer(_ =>
            {
                // The timer fires on a thread-pool thread; InvokeAsync moves the work onto the
                // component's synchronization context before state is touched.
                InvokeAsync(() =>
                {
                    _currentPage = 1;
                    ApplyFilters();
                });
            }, null, 500, Timeout.Infinite);
        }

        private void OnSearchChanged(KeyboardEventArgs args)
        {
            // On Enter key, apply filters immediately
            if (args.Key == "Enter")
            {
                // Stops the pending debounced run so it doesn't repeat this filtering.
                _searchTimer?.Dispose();
                _currentPage = 1;
                ApplyFilters();
            }
        }

        private void OnRoleFilterChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            _selectedRole = string.IsNullOrWhiteSpace(value) ? null : value;
            _currentPage = 1;
            ApplyFilters();
        }

        private void OnStoreFilterChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            // Guid.Parse throws if a non-empty value is not a valid Guid.
            _selectedStoreId = string.IsNullOrWhiteSpace(value) ? (Guid?)null : Guid.Parse(value);
            _currentPage = 1;
            ApplyFilters();
        }

        private void ClearFilters()
        {
            _searchTerm = string.Empty;
            _selectedRole = null;
            _selectedStoreId = null;
            _currentPage = 1;
            ApplyFilters();
        }

        private void OnPageChanged(int page)
        {
            // The page is not checked here; ApplyFilters only clamps values above the page count.
            _currentPage = page;
            ApplyFilters();
        }

        private async Task OpenUserFilterDialog()
        {
            // Finishes at once without doing anything.
            await Task.CompletedTask;
        }

        private async Task OpenAddDialog()
        {
            // Add mode: no existing user is passed to the dialog.
            var parameters = new DialogParameters<UserDialog>
            {
                { x => x.IsEdit, false },
                { x => x.User, null }
            };

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Medium,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<UserDialog>("Add User", parameters, options);
            var result = await dialog.Result;

            // Only a confirmed dialog triggers a reload; cancelling leaves the list as it is.
            if (!result!.Canceled)
            {
                await LoadUsers();
            }
        }

        private Task OpenViewDialog(UserResponse user)
        {
            // Viewing and editing both go to the same profile route rather than a dialog.
            Navigation.NavigateTo($"/profile/{user.Id}");
            return Task.CompletedTask;
        }

        private Task OpenEditDialog(UserResponse user)
        {
            Navigation.NavigateTo($"/profile/{user.Id}");
            return Task.CompletedTask;
        }

        private async Task DeleteUser(UserResponse user)
        {
            // The message box returns a nullable bool, null when dismissed, so only an explicit
            // true goes on to delete.
            var confirm = await DialogService.ShowMessageBox(
                "Delete User",
                $"Are you sure you want to delete user {user.FullName}?",
                yesText: "Delete",
                cancelText: "Cancel");

            if (confirm == true)
            {
                await RunBusy(async () =>
                {
                    var response = await ApiService.DeleteAsync<ResponseModel<object>>($"api/auth/DeleteUser/{user.Id}");
                    if (response?.IsSuccess == true)
                    {
                        ShowSuccess("User deleted successfully");
                        // Clears the selection if the deleted user was shown, so neither detail
                        // view keeps showing a removed user.
                        if (_selectedUser?.Id == user.Id)
                        {
                            _selectedUser = null;
                            _isMobileDetailOpen = false;
                        }
                        await LoadUsers();
                    }
                    else
                    {
                        ShowError(response?.Message ?? "Failed to delete user");
                    }
                });
            }
        }

        public void Dispose()
        {
            // Stops a pending search callback from running after the component is removed.
            _searchTimer?.Dispose();
        }
    }
}
