/*
 * Blazor page that lists roles, shows each role's permissions grouped by module, and lets the user
 * view, edit, create or delete roles through the API. Roles are loaded sorted by name, and
 * choosing one fetches its permission modules, which are mapped into private view-model classes
 * whose Granted flags the markup toggles. Saving collects the granted keys from modules available
 * in the plan and sends a create or an update, depending on the shared flags _isNewRole and
 * _selectedRole. After a successful save or delete, the editor closes and the list reloads, which
 * selects a role again.
 */
using Entities.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.Common.Domain.Auth;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Administration;

[Authorize]
[Authorize(Policy = "RoleFeature.View")]
[Route("/admin/roles")]
public partial class Roles : BaseComponent
{
    // ── State ──────────────────────────────────────────────────────────────
    private List<RoleResponse> _roles = new();
    /// <summary>
    /// Null either before any role has loaded or while creating a role, when _isNewRole is true.
    /// </summary>
    private RoleResponse? _selectedRole;
    /// <summary>
    /// Replaced as a whole on each selection or on starting a create; Granted edits live only here
    /// until a save sends them.
    /// </summary>
    private List<PermissionModuleVm> _modules = new();
    private string _roleName = string.Empty;
    private bool _isNewRole;
    private bool _showPermissionEditor;
    /// <summary>
    /// Checked by SaveRoleAsync and TogglePermission; the module-level toggles do not read it.
    /// </summary>
    private bool _isReadOnly;

    // ── Injected services ──────────────────────────────────────────────────
    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    // ── Lifecycle ──────────────────────────────────────────────────────────
    protected override async Task OnInitializedAsync()
    {
        // Loading the list also selects a role, so the permission panel is filled on first render
        // when any role exists.
        await LoadRolesAsync();
    }

    // ── Roles list ─────────────────────────────────────────────────────────
    private async Task LoadRolesAsync()
    {
        await RunBusy(async () =>
        {
            var rolesResponse = await ApiService.GetAsync<ResponseModel<List<RoleResponse>>>("api/role/ViewRoles");
            if (rolesResponse?.IsSuccess == true && rolesResponse.Data != null)
            {
                // The ordering decides the default selection: with roles "Cashier" and "Admin",
                // "Admin" becomes _roles[0] and is selected.
                _roles = rolesResponse.Data.OrderBy(x => x.RoleName).ToList();
                if (_selectedRole == null && _roles.Count > 0)
                {
                    await SelectRoleAsync(_roles[0]);
                }
                else if (_selectedRole != null)
                {
                    // Re-selects by RoleId so the name and modules match what the server now
                    // holds; if the role is gone, the old selection is kept.
                    var refreshed = _roles.FirstOrDefault(x => x.RoleId == _selectedRole.RoleId);
                    if (refreshed != null)
                    {
                        await SelectRoleAsync(refreshed);
                    }
                }
            }
            else
            {
                ShowError(rolesResponse?.Message ?? "Failed to load roles");
            }
        });
    }

    /// <summary>
    /// Not wrapped in RunBusy itself; when called from LoadRolesAsync, it runs inside that busy
    /// scope.
    /// </summary>
    private async Task SelectRoleAsync(RoleResponse role)
    {
        _isNewRole = false;
        var permissionsResponse = await ApiService.GetAsync<ResponseModel<RolePermissionEnvelope>>(
            $"api/role/GetAvailablePermissions?roleId={role.RoleId}");

        // Returns before any assignment, so the previous role, name and modules stay, but
        // _isNewRole has already been cleared.
        if (permissionsResponse?.IsSuccess != true || permissionsResponse.Data?.Modules == null)
        {
            ShowError(permissionsResponse?.Message ?? "Failed to load role permissions");
            return;
        }

        _selectedRole = role;
        _roleName     = role.RoleName ?? string.Empty;
        _modules      = permissionsResponse.Data.Modules.Select(MapModule).ToList();
    }

    /// <summary>
    /// The selection is cleared before the fetch so that a later save takes the create branch; no
    /// roleId is sent with this request.
    /// </summary>
    private async Task StartCreateRoleAsync()
    {
        _selectedRole   = null;
        _isNewRole      = true;
        _isReadOnly     = false;
        _showPermissionEditor = true;
        _roleName       = string.Empty;

        var permissionsResponse = await ApiService.GetAsync<ResponseModel<RolePermissionEnvelope>>(
            "api/role/GetAvailablePermissions");

        if (permissionsResponse?.IsSuccess == true && permissionsResponse.Data?.Modules != null)
        {
            _modules = permissionsResponse.Data.Modules.Select(MapModule).ToList();
        }
        else
        {
            // With an empty module list, a save would create the role with no permissions.
            _modules = new List<PermissionModuleVm>();
            ShowError(permissionsResponse?.Message ?? "Failed to load permissions");
        }
    }

    /// <summary>
    /// DisplayName falls back to FeatureGroup and then to empty, and null Permissions become an
    /// empty list so later LINQ and ModuleFullyGranted never see null.
    /// </summary>
    private PermissionModuleVm MapModule(PermissionModuleDto module) => new()
    {
        FeatureGroup      = module.FeatureGroup ?? string.Empty,
        DisplayName       = module.DisplayName ?? module.FeatureGroup ?? string.Empty,
        IsAvailableInPlan = module.IsAvailableInPlan,
        Permissions       = module.Permissions?.Select(permission => new PermissionItemVm
        {
            Key     = permission.Key ?? string.Empty,
            Label   = permission.Label ?? string.Empty,
            Granted = permission.Granted
        }).ToList() ?? new List<PermissionItemVm>()
    };

    /// <summary>
    /// Modules outside the plan cannot change, so grants sent by the server for them stay as
    /// loaded.
    /// </summary>
    private void ToggleModule(PermissionModuleVm module, bool granted)
    {
        if (!module.IsAvailableInPlan)
            return;
        foreach (var permission in module.Permissions)
            permission.Granted = granted;
    }

    private async Task SaveRoleAsync()
    {
        if (_isReadOnly)
        {
            ShowError("Read-only mode is enabled. Use Edit to modify permissions.");
            return;
        }

        if (string.IsNullOrWhiteSpace(_roleName))
        {
            ShowError("Role name is required");
            return;
        }

        // Example: module A (in plan, x granted, y not) and module B (not in plan, z granted) give
        // ["x"]. Distinct is ordinal and case-sensitive, so the same key granted in two modules is
        // sent once.
        var selectedPermissions = _modules
            .Where(x => x.IsAvailableInPlan)
            .SelectMany(x => x.Permissions)
            .Where(x => x.Granted)
            .Select(x => x.Key)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        await RunBusy(async () =>
        {
            if (_isNewRole)
            {
                var createRequest = new CreateRoleVM
                {
                    RoleName    = _roleName.Trim(),
                    Permissions = selectedPermissions
                };
                var createResponse = await ApiService.PostAsync<ResponseModel<RoleResponse>>(
                    "api/role/AddRole", createRequest);

                if (createResponse?.IsSuccess == true)
                {
                    ShowSuccess("Role created successfully");
                    ClosePermissionEditor();
                    // _selectedRole is still null here, so the reload selects the first role by
                    // name, not necessarily the new one.
                    await LoadRolesAsync();
                }
                else
                {
                    ShowError(createResponse?.Message ?? "Failed to create role");
                }
                return;
            }

            // Without a selected role the update is skipped and no message is shown.
            if (_selectedRole == null)
                return;

            var updateRequest = new UpdateRoleVM
            {
                RoleId      = _selectedRole.RoleId,
                RoleName    = _roleName.Trim(),
                Permissions = selectedPermissions
            };
            var updateResponse = await ApiService.PutAsync<ResponseModel<RoleResponse>>(
                "api/role/EditRole", updateRequest);

            if (updateResponse?.IsSuccess == true)
            {
                ShowSuccess("Role updated successfully");
                ClosePermissionEditor();
                // The reload re-selects this RoleId, refreshing its permissions from the server.
                await LoadRolesAsync();
            }
            else
            {
                ShowError(updateResponse?.Message ?? "Failed to update role ");
            }
        });
    }

    private async Task DeleteSelectedRoleAsync()
    {
        if (_selectedRole == null)
            return;

        // Only an explicit true continues, so Cancel or closing the box leaves the role untouched.
        var confirmed = await DialogService.ShowMessageBox(
            "Delete Role",
            $"Delete role '{_selectedRole.RoleName}'?",
            yesText: "Delete",
            cancelText: "Cancel");

        if (confirmed != true)
            return;

        await RunBusy(async () =>
        {
            var response = await ApiService.DeleteAsync<ResponseModel<RoleResponse>>(
                $"api/role/DeleteRole/{_selectedRole.RoleId}");

            if (response?.IsSuccess == true)
            {
                ShowSuccess("Role deleted successfully");
                // Clearing the selection before the reload makes LoadRolesAsync select the first
                // remaining role.
                _selectedRole = null;
                _modules      = new List<PermissionModuleVm>();
                _roleName     = string.Empty;
                ClosePermissionEditor();
                await LoadRolesAsync();
            }
            else
            {
                ShowError(response?.Message ?? "Failed to delete role");
            }
        });
    }

    /// <summary>
    /// The editor flags are set even when SelectRoleAsync fails, so the editor would then show the
    /// role that was already selected.
    /// </summary>
    private async Task OpenViewRoleAsync(RoleResponse role)
    {
        await SelectRoleAsync(role);
        _showPermissionEditor = true;
        _isReadOnly = true;
    }

    private async Task OpenEditRoleAsync(RoleResponse role)
    {
        await SelectRoleAsync(role);
        _showPermissionEditor = true;
        _isReadOnly = false;
    }

    private async Task DeleteRoleAsync(RoleResponse role)
    {
        // Sets the selection without fetching its permissions, so the confirmation dialog names
        // this row's role.
        _selectedRole = role;
        await DeleteSelectedRoleAsync();
    }

    private void ClosePermissionEditor()
    {
        _showPermissionEditor = false;
        _isReadOnly = false;
    }

    private void SwitchToEditMode()
    {
        _isReadOnly = false;
        // Requests a re-render so the editor drops its read-only state at once.
        StateHasChanged();
    }

    /// <summary>
    /// Closing discards nothing: unsaved Granted changes remain in _modules until another role is
    /// selected or a create starts.
    /// </summary>
    private void OnModalBackdropClick()
    {
        ClosePermissionEditor();
    }

    private void ToggleAllModules(bool granted)
    {
        // The plan filter repeats the check inside ToggleModule, so unavailable modules are
        // skipped either way.
        foreach (var module in _modules.Where(x => x.IsAvailableInPlan))
        {
            ToggleModule(module, granted);
        }
    }

    private void TogglePermission(PermissionModuleVm module, PermissionItemVm permission)
    {
        if (_isReadOnly || !module.IsAvailableInPlan)
            return;

        permission.Granted = !permission.Granted;
    }

    /// <summary>
    /// The Count check is needed because All returns true on an empty list, which would show an
    /// empty module as fully granted.
    /// </summary>
    private static bool ModuleFullyGranted(PermissionModuleVm module) =>
        module.Permissions.Count > 0 && module.Permissions.All(x => x.Granted);

    // ── Internal VM types (not exposed in Entities.Models) ─────────────────
    private sealed class RolePermissionEnvelope
    {
        /// <summary>
        /// Matches the Data of the GetAvailablePermissions response; SelectRoleAsync and
        /// StartCreateRoleAsync reject it when Modules is null.
        /// </summary>
        public List<PermissionModuleDto> Modules { get; set; } = new();
    }

    private sealed class PermissionModuleDto
    {
        public string? FeatureGroup      { get; set; }
        public string? DisplayName       { get; set; }
        public bool    IsAvailableInPlan { get; set; }
        public List<PermissionItemDto>? Permissions { get; set; }
    }

    private sealed class PermissionItemDto
    {
        public string? Key    { get; set; }
        public string? Label  { get; set; }
        public bool    Granted { get; set; }
    }

    /// <summary>
    /// Copy of the module data with non-null strings and lists, produced by MapModule, so the page
    /// binds and filters without null checks.
    /// </summary>
    private sealed class PermissionModuleVm
    {
        public string              FeatureGroup      { get; set; } = string.Empty;
        public string              DisplayName       { get; set; } = string.Empty;
        public bool                IsAvailableInPlan { get; set; }
        public List<PermissionItemVm> Permissions    { get; set; } = new();
    }

    private sealed class PermissionItemVm
    {
        public string Key     { get; set; } = string.Empty;
        public string Label   { get; set; } = string.Empty;
        public bool   Granted { get; set; }
    }
}
