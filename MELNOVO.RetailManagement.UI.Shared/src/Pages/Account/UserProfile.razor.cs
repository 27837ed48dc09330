/*
 * Blazor page at /profile that shows and edits either the signed-in user's own profile or, for
 * SuperAdmin and TenantAdmin viewers, another user's profile chosen by the optional route id.
 * Whenever the route id changes, it loads the profile, the subscription details and the role list
 * in parallel. The profile load also sets the viewer's permission flags, which decide which roles
 * can be shown and edited. A chosen photo is checked and held until save. Saving builds a
 * multipart form and sends it to the self-update endpoint or the admin edit endpoint, depending on
 * whose profile was loaded, and then reloads the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Entities.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.Common.Domain.Auth;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Layout;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Account
{
    [Authorize]
    [Route("/profile")]
    [Route("/profile/{UserId?}")]
    public partial class UserProfile : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; }
        [Inject] private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        [Inject] private ILogger<UserProfile> Logger { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        /// <summary>
        /// Optional route value; when blank, the page targets the signed-in user.
        /// </summary>
        [Parameter] public string UserId { get; set; }

        /// <summary>
        /// Set only after a successful load; the admin save branch takes the target user's Id from
        /// it.
        /// </summary>
        private UserResponse _userProfile;
        /// <summary>
        /// Form model bound to the inputs; LoadProfile overwrites all four fields on each
        /// successful load.
        /// </summary>
        private UpdateProfileVM _profileModel = new();
        private SubscriptionDetailsResponse _subscriptionDetails;
        /// <summary>
        /// Holds a file that passed OnPhotoSelected checks until a successful save clears it; a
        /// rejected file also clears it.
        /// </summary>
        private IBrowserFile _selectedPhoto;
        private string _upgradeLandingUrl = "/pricing";
        /// <summary>
        /// Starts true and changes only after a successful load; it picks the save endpoint and the
        /// Cancel destination.
        /// </summary>
        private bool _isSelfProfile = true;
        private string _currentUserId;
        private bool _isAdminViewer;
        private bool _canAssignAllRoles;
        private bool _canAssignEverythingExceptSuperAdmin;
        private List<string> _availableRoles = new();
        private List<string> _editableRoles = new();
        /// <summary>
        /// Starts at a value other than null, so the first call with no route id still passes the
        /// change check and loads.
        /// </summary>
        private string _previousUserId = "##unset##";

        protected override async Task OnParametersSetAsync()
        {
            // Blazor can call this again when the component is re-rendered with parameters; the
            // guard reloads only when the route id actually changes, e.g. going from /profile/a to
            // /profile/b.
            if (UserId == _previousUserId) return;
            _previousUserId = UserId;

            // A trailing slash is trimmed so joining with "/pricing" gives a single slash; a
            // missing or blank setting keeps the relative "/pricing".
            var configuredLandingBase = Configuration["LandingPage:BaseUrl"]?.TrimEnd('/');
            _upgradeLandingUrl = string.IsNullOrWhiteSpace(configuredLandingBase)
                ? "/pricing"
                : $"{configuredLandingBase}/pricing";

            // The three loads are independent of each other's results, and each handles its own
            // errors, so one failure does not stop the others.
            await Task.WhenAll(LoadProfile(), LoadSubscriptionDetails(), LoadRoles());
        }

        private async Task LoadProfile()
        {
            await RunBusy(async () =>
            {
                try
                {
                    var authState = await AuthStateTask;
                    var user = authState.User;
                    // Viewer identity and role flags are read from claims on every load, before
                    // any request is sent.
                    _currentUserId = user.FindFirst(ClaimTypes.NameIdentifier)?.Value;
                    _isAdminViewer = user.IsInRole("SuperAdmin") || user.IsInRole("TenantAdmin");
                    _canAssignAllRoles = user.IsInRole("SuperAdmin");
                    _canAssignEverythingExceptSuperAdmin = user.IsInRole("TenantAdmin");

                    var targetUserId = string.IsNullOrWhiteSpace(UserId) ? _currentUserId : UserId;
                    // Counts as another user's profile only when both ids are present and differ,
                    // ignoring case.
                    var isNonOwnedProfileRequest = !string.IsNullOrWhiteSpace(UserId)
                        && !string.IsNullOrWhiteSpace(_currentUserId)
                        && !string.Equals(UserId, _currentUserId, StringComparison.OrdinalIgnoreCase);

                    // A non-admin who asks for someone else's id is sent back to their own profile
                    // with a full reload, and no request is made.
                    if (isNonOwnedProfileRequest && !_isAdminViewer)
                    {
                        Navigation.NavigateTo("/profile", forceLoad: true);
                        return;
                    }

                    // An empty target, with no route id and no id claim, also counts as self, so
                    // the current-user endpoint is called.
                    var isSelfProfile = string.IsNullOrWhiteSpace(targetUserId)
                        || string.Equals(targetUserId, _currentUserId, StringComparison.OrdinalIgnoreCase);

                    var response = isSelfProfile
                        ? await ApiService.GetAsync<ResponseModel<UserResponse>>("api/auth/GetCurrentUserProfile")
                        : await ApiService.GetAsync<ResponseModel<UserResponse>>($"api/auth/ViewUserDetailById/by-id/{targetUserId}");

                    if (response?.IsSuccess == true && response.Data is not null)
                    {
                        _userProfile = response.Data;
                        _isSelfProfile = isSelfProfile;

                        // Splitting at most twice keeps everything after the first space as the
                        // last name: "Ana Maria Lopez" gives "Ana" and "Maria Lopez", "Ana" gives
                        // an empty last name, and a null name gives two empty strings.
                        var nameParts = _userProfile.FullName?.Split(' ', 2) ?? new[] { "", "" };
                        var firstName = nameParts.Length > 0 ? nameParts[0] : string.Empty;
                        var lastName = nameParts.Length > 1 ? nameParts[1] : string.Empty;

                        _profileModel.FirstName = firstName;
                        _profileModel.LastName = lastName;
                        _profileModel.Email = _userProfile.Email ?? string.Empty;
                        _profileModel.PhoneNumber = _userProfile.PhoneNumber ?? string.Empty;

                        // Only the target's current roles that the viewer may assign are kept; a
                        // non-admin viewer gets an empty list.
                        _editableRoles = GetAssignableRoles(_userProfile.Roles ?? new List<string>()).ToList();
                    }
                    else
                    {
                        // On failure the previously loaded profile and form values stay as they
                        // were.
                        ShowError(response?.Message ?? "Failed to load profile");
                    }
                }
                catch (Exception ex)
                {
                    ShowError($"Error loading profile: {ex.Message}");
                }
            });
        }

        private async Task LoadSubscriptionDetails()
        {
            try
            {
                // The current id is read again here rather than taken from _currentUserId, because
                // this runs at the same time as LoadProfile, which sets that field.
                var authState = await AuthStateTask;
                var currentUserId = authState.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
                // Null for the viewer's own profile, so the endpoint without a query string is
                // used; another user's id is URI-escaped into the query.
                var targetUserId = !string.IsNullOrWhiteSpace(UserId)
                    && !string.Equals(UserId, currentUserId, StringComparison.OrdinalIgnoreCase)
                    ? UserId
                    : null;
                var endpoint = string.IsNullOrWhiteSpace(targetUserId)
                    ? "api/subscription/GetSubscriptionDetails"
                    : $"api/subscription/GetSubscriptionDetails?userId={Uri.EscapeDataString(targetUserId)}";

                var response = await ApiService.GetAsync<ResponseModel<SubscriptionDetailsResponse>>(endpoint);
                // A failed response leaves the earlier details in place, and errors are only
                // logged, with no message shown to the user.
                if (response?.IsSuccess == true)
                {
                    _subscriptionDetails = response.Data;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load subscription details on profile page.");
            }
        }

        private async Task LoadRoles()
        {
            try
            {
                var response = await ApiService.GetAsync<ResponseModel<List<RoleResponse>>>("api/role/ViewRoles");
                if (response?.IsSuccess == true && response.Data != null)
                {
                    // Blank names are dropped and duplicates that differ only in case are merged,
                    // keeping the first spelling seen.
                    _availableRoles = response.Data
                        .Select(role => role.RoleName)
                        .Where(role => !string.IsNullOrWhiteSpace(role))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load role list on profile page.");
            }
        }

        private void OnPhotoSelected(InputFileChangeEventArgs e)
        {
            var file = e.File;
            // The check relies on the browser-reported content type prefix, not on the file's
            // bytes.
            if (!file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                ShowError("Only image files are allowed.");
                _selectedPhoto = null;
                return;
            }

            // 2 * 1024 * 1024 = 2,097,152 bytes, the same cap passed to OpenReadStream in
            // SaveProfile, so a file accepted here fits within that read limit.
            if (file.Size > 2 * 1024 * 1024)
            {
                ShowError("Image must be under 2 MB.");
                _selectedPhoto = null;
                return;
            }

            _selectedPhoto = file;
        }

        /// <summary>
        /// Turns a stored photo path into a usable image URL; the order of the checks decides which
        /// form a value takes.
        /// </summary>
        private string GetPhotoUrl(string photoPath)
        {
            if (string.IsNullOrWhiteSpace(photoPath)) return string.Empty;

            var normalized = photoPath.Replace('\\', '/').Trim();
            // Paths starting with a slash skip the absolute-URI test and fall through to the
            // uploads mapping below.
            if (!normalized.StartsWith('/')
                && Uri.TryCreate(normalized, UriKind.Absolute, out var absoluteUri))
                return absoluteUri.ToString();

            if (normalized.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                return normalized;

            // Example: "\\photos\\a.png" becomes "photos/a.png" and then
            // "{ApiBaseUrl}/uploads/photos/a.png"; without ApiBaseUrl the relative "photos/a.png"
            // is returned.
            var apiBase = Configuration["ApiBaseUrl"]?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(apiBase))
                return normalized.TrimStart('/');

            return $"{apiBase}/uploads/{normalized.TrimStart('/')}";
        }

        private async Task SaveProfile()
        {
            await RunBusy(async () =>
            {
                try
                {
                    // The self branch and the admin branch fill this same form with different
                    // fields.
                    var content = new MultipartFormDataContent();

                    // Own profile: first and last names are sent separately, and roles are never
                    // sent.
                    if (_isSelfProfile)
                    {
                        content.Add(new StringContent(_profileModel.FirstName), "FirstName");
                        content.Add(new StringContent(_profileModel.LastName), "LastName");
                        content.Add(new StringContent(_profileModel.Email), "Email");
                        content.Add(new StringContent(_profileModel.PhoneNumber ?? string.Empty), "PhoneNumber");

                        if (_selectedPhoto != null)
                        {
                            // The 2 MB cap matches OnPhotoSelected; a read error here is caught by
                            // the outer catch and shown as an error.
                            var stream = _selectedPhoto.OpenReadStream(2 * 1024 * 1024);
                            var fileContent = new StreamContent(stream);
                            fileContent.Headers.ContentType = new MediaTypeHeaderValue(_selectedPhoto.ContentType);
                            content.Add(fileContent, "photo", _selectedPhoto.Name);
                        }

                        var response = await ApiService.PutAsync<ResponseModel<object>>("api/auth/UpdateCurrentUserProfile", content);

                        if (response?.IsSuccess == true)
                        {
                            ShowSuccess("Profile updated successfully");
                            // Reloading refreshes the form and photo from the server; the selected
                            // photo is cleared only after that.
                            await LoadProfile();
                            _selectedPhoto = null;
                        }
                        else
                        {
                            ShowError(response?.Message ?? "Failed to update profile");
                        }

                        // Stops here so the admin-only fields below are not added to the
                        // self-update request.
                        return;
                    }

                    // Uses an empty Id if no profile was loaded.
                    content.Add(new StringContent(_userProfile?.Id ?? string.Empty), "Id");
                    // Blank name parts are skipped, so "Ana" with an empty last name sends "Ana"
                    // rather than "Ana ".
                    content.Add(new StringContent(string.Join(" ", new[] { _profileModel.FirstName, _profileModel.LastName }.Where(value => !string.IsNullOrWhiteSpace(value)))), "FullName");
                    content.Add(new StringContent(_profileModel.Email), "Email");
                    content.Add(new StringContent(_profileModel.PhoneNumber ?? string.Empty), "PhoneNumber");
                    // Address is always sent empty from this page.
                    content.Add(new StringContent(string.Empty), "Address");

                    // Each role becomes a repeated "Roles" field, with case-insensitive duplicates
                    // sent once.
                    foreach (var role in _editableRoles.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        content.Add(new StringContent(role), "Roles");
                    }

                    if (_selectedPhoto != null)
                    {
                        var stream = _selectedPhoto.OpenReadStream(2 * 1024 * 1024);
                        var fileContent = new StreamContent(stream);
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue(_selectedPhoto.ContentType);
                        content.Add(fileContent, "photo", _selectedPhoto.Name);
                    }

                    var adminResponse = await ApiService.PutAsync<ResponseModel<object>>("api/auth/EditUser", content);
                    if (adminResponse?.IsSuccess == true)
                    {
                        ShowSuccess("Profile updated successfully");
                        await LoadProfile();
                        _selectedPhoto = null;
                    }
                    else
                    {
                        ShowError(adminResponse?.Message ?? "Failed to update profile");
                    }
                }
                catch (Exception ex)
                {
                    ShowError($"Error updating profile: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Compares ignoring case, so the check box state matches roles whatever their spelling in
        /// the user record.
        /// </summary>
        private bool IsRoleSelected(string role) => _editableRoles.Contains(role, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// SuperAdmin may assign every role and TenantAdmin every role except SuperAdmin; anyone
        /// else gets none. If both flags are set, the SuperAdmin rule is checked first and applies.
        /// </summary>
        private IEnumerable<string> GetAssignableRoles(IEnumerable<string> roles)
        {
            var roleList = roles.Where(role => !string.IsNullOrWhiteSpace(role))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            if (_canAssignAllRoles)
            {
                return roleList;
            }

            if (_canAssignEverythingExceptSuperAdmin)
            {
                return roleList.Where(role => !string.Equals(role, "SuperAdmin", StringComparison.OrdinalIgnoreCase));
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Applies the same permission rule as GetAssignableRoles to the full role list, which
        /// gives the choices the viewer may tick.
        /// </summary>
        private IEnumerable<string> GetFilteredAvailableRoles()
        {
            if (_canAssignAllRoles)
            {
                return _availableRoles;
            }

            if (_canAssignEverythingExceptSuperAdmin)
            {
                return _availableRoles.Where(role => !string.Equals(role, "SuperAdmin", StringComparison.OrdinalIgnoreCase));
            }

            return Enumerable.Empty<string>();
        }

        private void ToggleRole(string role)
        {
            // Removing drops every case variant of the role by building a new list; adding appends
            // the name exactly as given.
            if (_editableRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
            {
                _editableRoles = _editableRoles
                    .Where(selectedRole => !string.Equals(selectedRole, role, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                return;
            }

            _editableRoles.Add(role);
        }

        private void Cancel()
        {
            // Own profile returns to the home page; another user's profile returns to the admin
            // user list.
            Navigation.NavigateTo(_isSelfProfile ? "/" : "/admin/users");
        }

        private async Task OpenSetPassword()
        {
            var options = new DialogOptions { MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
            var parameters = new DialogParameters<SetPasswordDialog>
            {
                { d => d.Intro, "Set a new password for your account. You can keep signing in with Email OTP as well — a password is optional." }
            };

            var dialog = await DialogService.ShowAsync<SetPasswordDialog>("Set Your Password", parameters, options);
            var dlgResult = await dialog.Result;

            // The success message appears only when the dialog returns a result that was not
            // cancelled; nothing else on this page changes.
            if (dlgResult is not null && !dlgResult.Canceled)
            {
                ShowSuccess("Password updated. Use it the next time you sign in.");
            }
        }
    }
}
