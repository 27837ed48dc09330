/*
 * Shows a dialog that either creates a new user or edits an existing one, depending on IsEdit. On
 * startup it reads the caller's roles, then loads stores and roles from the API. In edit mode it
 * also copies the passed User into the edit model, keeping only the roles the caller may assign.
 * The render tree is built by hand: BuildRenderTree picks one EditForm bound to the matching
 * model, and helper methods emit each field inside its own region. Role checkboxes update
 * _selectedRoles, which Save checks and posts as multipart form data together with the other
 * fields and an optional photo. On success the dialog closes with an Ok(true) result.
 */
using System.Linq.Expressions;
using System.Net.Http.Headers;
using Entities.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.Common.Domain.Auth;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Administration;

/// <summary>
/// Uses AuthStateTask, RunBusy, ShowSuccess and ShowError, which come from BaseComponent because
/// they are not declared here.
/// </summary>
public class UserDialog : BaseComponent
{
    /// <summary>
    /// Supplied by the hosting dialog; Cancel and a successful save use it to close the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Read only when IsEdit is true; if it is null in edit mode, the edit form starts with an
    /// empty model.
    /// </summary>
    [Parameter] public UserResponse? User { get; set; }
    [Parameter] public bool IsEdit { get; set; }
    [Inject] private Interfaces.IAPIService ApiService { get; set; } = default!;

    private RegisterVM _userModel = new();
    private EditUserVM _editModel = new();
    /// <summary>
    /// The working role selection for both modes. ToggleRole assigns this same list to the active
    /// model's Roles, so the field and the model stay in step.
    /// </summary>
    private List<string> _selectedRoles = [];
    private List<GetStore> _stores = new();
    private List<string> _availableRoles = new();
    /// <summary>
    /// Store choice for edit mode only; add mode binds straight to _userModel.StoreId.
    /// </summary>
    private Guid? _selectedStoreId;
    /// <summary>
    /// Only the browser file reference is kept; its stream is opened when the form is posted.
    /// </summary>
    private IBrowserFile? _photoFile;
    /// <summary>
    /// Set once by ResolveCurrentUserRoleAsync and read by FilterAssignableRoles to limit which
    /// roles the dialog offers.
    /// </summary>
    private bool _canAssignSuperAdmin;
    private bool _canAssignTenantAdmin;

    protected override async Task OnInitializedAsync()
    {
        // Order matters: the role flags must be set before LoadRoles and the edit-model copy call
        // FilterAssignableRoles, otherwise both flags are false and every role list comes out
        // empty.
        await ResolveCurrentUserRoleAsync();
        await LoadStores();
        await LoadRoles();

        if (IsEdit && User != null)
        {
            _editModel = new EditUserVM
            {
                Id = User.Id,
                FullName = User.FullName ?? string.Empty,
                Email = User.Email ?? string.Empty,
                PhoneNumber = User.PhoneNumber ?? string.Empty,
                Address = User.Address ?? string.Empty,
                Roles = FilterAssignableRoles(User.Roles ?? []).ToList()
            };
            // ToList runs a second time, so this is a separate list from _editModel.Roles. For
            // example, a TenantAdmin editing a user with roles "SuperAdmin" and "Cashier" gets
            // just "Cashier" here.
            _selectedRoles = FilterAssignableRoles(User.Roles ?? []).ToList();
            // An empty Guid becomes null so the store select shows its "Select store" placeholder
            // instead of an unmatched value.
            _selectedStoreId = User.StoreId != Guid.Empty ? User.StoreId : null;
        }
        else
        {
            _userModel = new RegisterVM
            {
                Roles = [],
            };
        }
    }

    private async Task ResolveCurrentUserRoleAsync()
    {
        var authState = await AuthStateTask;
        // The `== true` comparison treats a missing principal as having neither role.
        _canAssignSuperAdmin = authState.User?.IsInRole("SuperAdmin") == true;
        _canAssignTenantAdmin = authState.User?.IsInRole("TenantAdmin") == true;
    }

    private async Task LoadStores()
    {
        // Only the first page, up to 100 stores, is requested; stores beyond that do not appear in
        // the select.
        var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore>>>>("api/store/ViewStoreList?page=1&size=100");
        // On failure or when no items come back, _stores keeps its previous value, an empty list
        // at first.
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
        if (response?.IsSuccess == true && response.Data is not null)
        {
            // Role names from the API lose blank entries and case-insensitive duplicates before
            // the access filter runs, so "Admin" and "admin" yield one checkbox.
            _availableRoles = FilterAssignableRoles(response.Data
                .Select(role => role.RoleName)
                .Where(role => !string.IsNullOrWhiteSpace(role))
                .Distinct(StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
        else
        {
            // With no roles available, RenderRolesField draws no checkboxes and ToggleRole ignores
            // every role.
            _availableRoles = [];
        }
    }

    /// <summary>
    /// SuperAdmin callers get every role; TenantAdmin callers get every role except SuperAdmin
    /// (compared case-insensitively); anyone else gets none. Distinct keeps the casing of the first
    /// occurrence. The flags are checked when the method is called, while the Where clauses run
    /// when the caller enumerates the result.
    /// </summary>
    private IEnumerable<string> FilterAssignableRoles(IEnumerable<string> roles)
    {
        var distinctRoles = roles
            .Where(role => !string.IsNullOrWhiteSpace(role))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        if (_canAssignSuperAdmin)
        {
            return distinctRoles;
        }

        if (_canAssignTenantAdmin)
        {
            return distinctRoles.Where(role => !string.Equals(role, "SuperAdmin", StringComparison.OrdinalIgnoreCase));
        }

        return Enumerable.Empty<string>();
    }

    private async Task OnPhotoChanged(InputFileChangeEventArgs e)
    {
        // Only the reference is stored; the field's next render shows the chosen file name under
        // the input.
        _photoFile = e.File;
    }

    /// <summary>
    /// Case-insensitive, matching how roles are stored in _availableRoles and _selectedRoles.
    /// </summary>
    private bool IsRoleSelected(string role) =>
        _selectedRoles.Contains(role, StringComparer.OrdinalIgnoreCase);

    private bool IsRoleAvailable(string role) =>
        _availableRoles.Contains(role, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Called from each checkbox's onchange handler; flips the role between selected and
    /// unselected.
    /// </summary>
    private void ToggleRole(string role)
    {
        // Roles outside the caller's assignable list cannot be added or removed from here.
        if (!IsRoleAvailable(role))
        {
            return;
        }

        if (_selectedRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
        {
            // Builds a new list that drops every case variant of the role, rather than removing a
            // single entry.
            _selectedRoles = _selectedRoles.Where(selectedRole => !string.Equals(selectedRole, role, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        else
        {
            _selectedRoles.Add(role);
        }

        // Keeps the bound model's Roles pointing at the current selection so Roles validation sees
        // the change.
        if (IsEdit)
        {
            _editModel.Roles = _selectedRoles;
        }
        else
        {
            _userModel.Roles = _selectedRoles;
        }
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Wired to EditForm's OnValidSubmit, so it runs only after DataAnnotations validation has
    /// passed.
    /// </summary>
    private async Task Save()
    {
        if (IsEdit)
        {
            await SaveEdit();
        }
        else
        {
            await SaveAdd();
        }
    }

    private async Task SaveAdd()
    {
        // Add mode requires a name, email, password, store and at least one role; an empty role
        // selection is caught here.
        if (string.IsNullOrWhiteSpace(_userModel.FullName) ||
            string.IsNullOrWhiteSpace(_userModel.Email) ||
            string.IsNullOrWhiteSpace(_userModel.Password) ||
            _userModel.StoreId is null ||
            !_selectedRoles.Any())
        {
            ShowError("Please fill all required fields", 2500);
            return;
        }

        _userModel.Roles = _selectedRoles;

        // The upload and the response handling run inside RunBusy.
        await RunBusy(async () =>
        {
            // Disposing the multipart content after the request also disposes the parts added to
            // it, including the photo stream.
            using var formData = new MultipartFormDataContent();
            formData.Add(new StringContent(_userModel.FullName ?? string.Empty), "FullName");
            formData.Add(new StringContent(_userModel.Email ?? string.Empty), "Email");
            formData.Add(new StringContent(_userModel.PhoneNumber ?? string.Empty), "PhoneNumber");
            formData.Add(new StringContent(_userModel.Address ?? string.Empty), "Address");
            formData.Add(new StringContent(_userModel.StoreId?.ToString() ?? string.Empty), "StoreId");
            formData.Add(new StringContent(_userModel.Password ?? string.Empty), "Password");
            // Roles is sent as a repeated field, one part per selected role, so two roles produce
            // two "Roles" parts.
            foreach (var role in _selectedRoles)
            {
                formData.Add(new StringContent(role), "Roles");
            }

            if (_photoFile is not null)
            {
                // The read limit is 10 * 1024 * 1024 = 10,485,760 bytes; reading a larger file
                // throws instead of sending a truncated upload.
                var fileContent = new StreamContent(_photoFile.OpenReadStream(10 * 1024 * 1024));
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(_photoFile.ContentType);
                // The file goes under the part name "photo", with the browser-supplied file name.
                formData.Add(fileContent, "photo", _photoFile.Name);
            }

            var response = await ApiService.PostAsync<ResponseModel<object>>("api/auth/AddUser", formData);
            if (response?.IsSuccess == true)
            {
                ShowSuccess("User created successfully", 1500);
                // The caller receives Ok(true) only when the API reports success; on failure the
                // dialog stays open.
                MudDialog.Close(DialogResult.Ok(true));
            }
            else
            {
                // Shows the API's message when one is returned, otherwise a generic failure text.
                ShowError(response?.Message ?? "Failed to create user", 2500);
            }
        });
    }

    private async Task SaveEdit()
    {
        // Edit mode requires no password or store, only a name, email and at least one role.
        if (string.IsNullOrWhiteSpace(_editModel.FullName) ||
            string.IsNullOrWhiteSpace(_editModel.Email) ||
            !_selectedRoles.Any())
        {
            ShowError("Please fill all required fields", 2500);
            return;
        }

        _editModel.Roles = _selectedRoles;

        await RunBusy(async () =>
        {
            using var formData = new MultipartFormDataContent();
            // A null Id is sent as an empty string rather than being left out.
            formData.Add(new StringContent(_editModel.Id?.ToString() ?? string.Empty), "Id");

            formData.Add(new StringContent(_editModel.FullName ?? string.Empty), "FullName");
            formData.Add(new StringContent(_editModel.Email ?? string.Empty), "Email");
            formData.Add(new StringContent(_editModel.PhoneNumber ?? string.Empty), "PhoneNumber");
            formData.Add(new StringContent(_editModel.Address ?? string.Empty), "Address");
            // The store comes from _selectedStoreId, not from _editModel; with no store chosen, an
            // empty value is sent.
            formData.Add(new StringContent(_selectedStoreId?.ToString() ?? string.Empty), "StoreId");
            foreach (var role in _selectedRoles)
            {
                formData.Add(new StringContent(role), "Roles");
            }

            if (_photoFile is not null)
            {
                var fileContent = new StreamContent(_photoFile.OpenReadStream(10 * 1024 * 1024));
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(_photoFile.ContentType);
                formData.Add(fileContent, "photo", _photoFile.Name);
            }

            // Edits go out as a PUT to a different endpoint, but with the same multipart layout as
            // creation.
            var response = await ApiService.PutAsync<ResponseModel<object>>("api/auth/EditUser", formData);
            if (response?.IsSuccess == true)
            {
                ShowSuccess("User updated successfully", 1500);
                MudDialog.Close(DialogResult.Ok(true));
            }
            else
            {
                ShowError(response?.Message ?? "Failed to update user", 2500);
            }
        });
    }

    /// <summary>
    /// Both branches use their own fixed sequence numbers (11–14 versus 15–18). The renderer
    /// therefore treats the edit form and the add form as different components.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card border-0 shadow-sm");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header bg-white border-0 pb-0");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex align-items-center justify-content-between gap-2");
        builder.OpenElement(6, "h6");
        builder.AddAttribute(7, "class", "mb-0");
        builder.AddContent(8, IsEdit ? "Edit User" : "Add User");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-body");
        if (IsEdit)
        {
            builder.OpenComponent<EditForm>(11);
            builder.AddAttribute(12, "Model", _editModel);
            builder.AddAttribute(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The EditContext argument is not used; the fragment just calls the matching form
            // renderer.
            builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => RenderEditForm(formBuilder)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<EditForm>(15);
            builder.AddAttribute(16, "Model", _userModel);
            builder.AddAttribute(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => RenderAddForm(formBuilder)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Email is rendered disabled here, so an existing user's email cannot be changed from this
    /// form. The roles section shows a note instead of a validation message.
    /// </summary>
    private void RenderEditForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-3");
        RenderTextField(builder, 4, "col-12 col-md-6", "Full Name", null, false, _editModel.FullName,
            value => _editModel.FullName = value, () => _editModel.FullName);
        RenderTextField(builder, 5, "col-12 col-md-6", "Email", "email", true, _editModel.Email,
            value => _editModel.Email = value, () => _editModel.Email);
        RenderTextField(builder, 6, "col-12 col-md-6", "Phone Number", "tel", false, _editModel.PhoneNumber,
            value => _editModel.PhoneNumber = value, () => _editModel.PhoneNumber);
        // The store select binds to _selectedStoreId, which SaveEdit sends in place of any store
        // value on _editModel.
        RenderStoreField(builder, 7, _selectedStoreId, value => _selectedStoreId = value, () => _selectedStoreId);
        RenderTextField(builder, 8, "col-12", "Address", null, false, _editModel.Address,
            value => _editModel.Address = value, () => _editModel.Address);
        RenderRolesField(builder, 9, "role-", "Roles are loaded from the database and filtered by your access", null);
        RenderPhotoField(builder, 10);
        builder.CloseElement();

        RenderActions(builder, 11, "Update");
    }

    /// <summary>
    /// Builds the same layout as the edit form, plus a password field. Email stays editable, and
    /// roles get a validation message bound to _userModel.Roles.
    /// </summary>
    private void RenderAddForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-3");
        RenderTextField(builder, 4, "col-12 col-md-6", "Full Name", null, false, _userModel.FullName,
            value => _userModel.FullName = value, () => _userModel.FullName);
        RenderTextField(builder, 5, "col-12 col-md-6", "Email", "email", false, _userModel.Email,
            value => _userModel.Email = value, () => _userModel.Email);
        RenderTextField(builder, 6, "col-12 col-md-6", "Phone Number", "tel", false, _userModel.PhoneNumber,
            value => _userModel.PhoneNumber = value, () => _userModel.PhoneNumber);
        RenderTextField(builder, 7, "col-12 col-md-6", "Password", "password", false, _userModel.Password,
            value => _userModel.Password = value, () => _userModel.Password, "Minimum 6 characters");
        RenderTextField(builder, 8, "col-12", "Address", null, false, _userModel.Address,
            value => _userModel.Address = value, () => _userModel.Address);
        RenderStoreField(builder, 9, _userModel.StoreId, value => _userModel.StoreId = value, () => _userModel.StoreId);
        RenderRolesField(builder, 10, "role-create-", null, () => _userModel.Roles);
        RenderPhotoField(builder, 11);
        builder.CloseElement();

        RenderActions(builder, 12, "Create");
    }

    /// <summary>
    /// OpenRegion gives this helper its own sequence scope, so the numbers inside it can start at 0
    /// whatever sequence the caller passes.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string? inputType, bool disabled,
        string? value, Action<string?> setValue, Expression<Func<string?>> valueExpression, string? hint = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenComponent<InputText>(5);
        builder.AddAttribute(6, "class", "form-control");
        // Optional attributes keep fixed sequence numbers, so leaving one out does not shift the
        // sequence numbers that follow.
        if (inputType is not null)
        {
            builder.AddAttribute(7, "type", inputType);
        }
        if (disabled)
        {
            builder.AddAttribute(8, "disabled", true);
        }
        builder.AddAttribute(9, "Value", value);
        // InputText needs Value, ValueChanged and ValueExpression together; the expression also
        // tells ValidationMessage which field's errors to show.
        builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
        builder.AddAttribute(11, "ValueExpression", valueExpression);
        builder.CloseComponent();

        builder.OpenComponent<ValidationMessage<string?>>(12);
        builder.AddAttribute(13, "For", valueExpression);
        builder.CloseComponent();

        if (hint is not null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-text");
            builder.AddContent(16, hint);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a nullable-Guid select listing the loaded stores, with its own validation message.
    /// </summary>
    private void RenderStoreField(RenderTreeBuilder builder, int sequence, Guid? value, Action<Guid?> setValue, Expression<Func<Guid?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-md-6");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        builder.AddContent(4, "Store");
        builder.CloseElement();

        builder.OpenComponent<InputSelect<Guid?>>(5);
        builder.AddAttribute(6, "class", "form-select");
        builder.AddAttribute(7, "Value", value);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, setValue));
        builder.AddAttribute(9, "ValueExpression", valueExpression);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            // The placeholder's empty value binds back as null for the nullable Guid, which
            // SaveAdd treats as a missing store.
            optionsBuilder.AddMarkupContent(0, "<option value=\"\">Select store</option>");
            foreach (var store in _stores)
            {
                // Each store option reuses the same sequence numbers inside the loop and carries
                // no key.
                optionsBuilder.OpenElement(1, "option");
                optionsBuilder.AddAttribute(2, "value", store.Id);
                optionsBuilder.AddContent(3, store.StoreName);
                optionsBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<ValidationMessage<Guid?>>(11);
        builder.AddAttribute(12, "For", valueExpression);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one checkbox per role in _availableRoles. A note or a validation message is added
    /// only when one is passed.
    /// </summary>
    private void RenderRolesField(RenderTreeBuilder builder, int sequence, string idPrefix, string? note, Expression<Func<List<string>>>? validationFor)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center mb-2");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "form-label mb-0");
        builder.AddContent(6, "Roles");
        builder.CloseElement();
        if (note is not null)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "text-muted small");
            builder.AddContent(9, note);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex flex-wrap gap-3");
        foreach (var role in _availableRoles)
        {
            // The id prefix differs between the two forms, giving each label's "for" a distinct
            // checkbox id.
            var checkboxId = idPrefix + role;
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "form-check form-check-inline");

            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "class", "form-check-input");
            builder.AddAttribute(16, "type", "checkbox");
            builder.AddAttribute(17, "id", checkboxId);
            // The checked state comes from _selectedRoles on each render, not from the browser's
            // own checkbox state.
            builder.AddAttribute(18, "checked", IsRoleSelected(role));
            // The handler ignores the event value and always toggles, so correctness relies on the
            // render matching _selectedRoles.
            builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => ToggleRole(role)));
            builder.CloseElement();

            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "form-check-label");
            builder.AddAttribute(22, "for", checkboxId);
            builder.AddContent(23, role);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // Only the add form passes an expression, so only that form shows Roles validation errors.
        if (validationFor is not null)
        {
            builder.OpenComponent<ValidationMessage<List<string>>>(24);
            builder.AddAttribute(25, "For", validationFor);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lets the user pick one image file; the choice is kept in _photoFile and read when the form
    /// is posted.
    /// </summary>
    private void RenderPhotoField(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        builder.AddContent(4, "Photo (Optional)");
        builder.CloseElement();

        builder.OpenComponent<InputFile>(5);
        builder.AddAttribute(6, "class", "form-control");
        builder.AddAttribute(7, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnPhotoChanged));
        builder.AddAttribute(8, "accept", "image/*");
        builder.CloseComponent();

        // Shows the chosen file name after OnPhotoChanged has stored a file.
        if (_photoFile != null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "form-text");
            builder.AddContent(11, "Selected: ");
            builder.AddContent(12, _photoFile.Name);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The Cancel button has type "button" so it does not submit the form. The submit button
    /// triggers validation and then Save.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder, int sequence, string submitText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-end gap-2 mt-4");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(6, "Cancel");
        builder.CloseElement();

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "submit");
        builder.AddAttribute(9, "class", "btn btn-primary btn-sm");
        builder.AddContent(10, submitText);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }
}
