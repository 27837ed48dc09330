/*
 * A modal form for adding or editing a category, rendered with MudBlazor's dialog and a Blazor
 * EditForm. On initialization the incoming Category parameter picks which DTO the form edits, and
 * the Name and Description inputs write straight into that object. A valid submit runs Save, which
 * sends it with PUT or POST according to IsEdit and the model's runtime type. Save then reports
 * the outcome in a snackbar and closes the dialog with a true result only on success. Cancel
 * dismisses the dialog through the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class CategoryDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog host. Save and Cancel use it to end the
        /// dialog, so the component only works when opened as a dialog.
        /// </summary>
        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; } = default!;
        [Inject]
        private IAPIService ApiService { get; set; } = default!;
        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Expected to be a CreateCategory or an UpdateCategory. Any other value, or null, leaves
        /// the form editing a fresh CreateCategory.
        /// </summary>
        [Parameter] public object Category { get; set; }
        [Parameter] public bool IsEdit { get; set; }
        /// <summary>
        /// True while a request is in flight. The render tree reads it to disable the submit button
        /// and show a spinner.
        /// </summary>
        private bool IsSaving { get; set; }

        /// <summary>
        /// Collects any attributes the caller passes that match no declared parameter. They are
        /// forwarded unchanged onto the MudDialog.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> UserAttributes { get; set; }

        /// <summary>
        /// The form edits this object in place, so a caller-supplied DTO is changed directly as the
        /// user types.
        /// </summary>
        private BaseCategoryDto _model = new CreateCategory();

        /// <summary>
        /// Runs once, so a Category value set after the first render does not replace the model.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Category is CreateCategory create)
                _model = create;
            else if (Category is UpdateCategory update)
                _model = update;
        }

        /// <summary>
        /// Only reached through OnValidSubmit, so data-annotation validation has already passed.
        /// </summary>
        private async Task Save()
        {
            IsSaving = true;
            try
            {
                ResponseModel<object> response;
                // The endpoint depends on both IsEdit and the runtime type. With IsEdit true and a
                // CreateCategory, the first test fails and the model is POSTed as a new category.
                // With IsEdit false and an UpdateCategory, neither test matches and the error
                // branch runs.
                if (IsEdit && _model is UpdateCategory updateModel)
                {
                    response = await ApiService.PutAsync<ResponseModel<object>>("api/category/EditCategory", updateModel);
                }
                else if (_model is CreateCategory createModel)
                {
                    response = await ApiService.PostAsync<ResponseModel<object>>("api/category/AddCategory", createModel);
                }
                else
                {
                    Snackbar.Add("Invalid category data", Severity.Error);
                    // The finally block still runs on this early return, so IsSaving is cleared.
                    return;
                }
                // A null response fails this check, and the next branch then falls back to
                // "Operation failed" because Message is also unavailable.
                if (response?.IsSuccess == true)
                {
                    Snackbar.Add(IsEdit ? "Category updated successfully" : "Category created successfully", Severity.Success);
                    MudDialog.Close(DialogResult.Ok(true));
                }
                else
                {
                    Snackbar.Add(response?.Message ?? "Operation failed", Severity.Error);
                }
            }
            finally
            {
                // Clearing the flag here re-enables the Save button even if the API call throws.
                // The exception itself still propagates.
                IsSaving = false;
            }
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// Hand-written render tree. Sequence numbers must stay fixed per source position, because
        /// Blazor's diffing pairs frames by them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddMultipleAttributes(1, UserAttributes);
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenElement(3, "div");
                title.AddAttribute(4, "class", "fw-medium");
                title.AddContent(5, IsEdit ? "Edit Category" : "Add Category");
                title.CloseElement();
            }));
            builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<EditForm>(7);
                content.AddComponentParameter(8, "Model", (object)_model);
                // EditForm runs validation first and calls Save only when the model is valid.
                content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
                content.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(11);
                    form.CloseComponent();
                    form.AddMarkupContent(12, "\r\n            ");
                    form.OpenComponent<ValidationSummary>(13);
                    form.CloseComponent();
                    form.AddMarkupContent(14, "\r\n            ");

                    form.OpenElement(15, "div");
                    form.AddAttribute(16, "class", "p-2 d-flex flex-column gap-2");

                    form.OpenElement(17, "div");
                    form.AddMarkupContent(18, "<label class=\"form-label form-label-sm\">Category Name</label>\r\n                    ");
                    form.OpenComponent<InputText>(19);
                    form.AddComponentParameter(20, "class", "form-control");
                    form.AddComponentParameter(21, "placeholder", "Enter Category Name");
                    form.AddComponentParameter(22, "Value", _model.Name);
                    form.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Name = value));
                    // InputText requires ValueExpression to identify the bound field for
                    // validation messages. It must point at the same property that Value and
                    // ValueChanged use.
                    form.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => _model.Name));
                    form.CloseComponent();
                    form.CloseElement();
                    form.AddMarkupContent(25, "\r\n                ");

                    form.OpenElement(26, "div");
                    form.AddMarkupContent(27, "<label class=\"form-label form-label-sm\">Description</label>\r\n                    ");
                    form.OpenComponent<InputTextArea>(28);
                    form.AddComponentParameter(29, "class", "form-control");
                    form.AddComponentParameter(30, "rows", "2");
                    form.AddComponentParameter(31, "placeholder", "Enter Description");
                    form.AddComponentParameter(32, "Value", _model.Description);
                    form.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Description = value));
                    form.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => _model.Description));
                    form.CloseComponent();
                    form.CloseElement();

                    form.CloseElement();
                    form.AddMarkupContent(35, "\r\n            ");

                    form.OpenElement(36, "div");
                    form.AddAttribute(37, "class", "d-flex justify-content-end p-2 mt-2 gap-2");

                    form.OpenElement(38, "button");
                    // Declaring type "button" keeps Cancel from submitting the surrounding form.
                    form.AddAttribute(39, "type", "button");
                    form.AddAttribute(40, "class", "btn btn-outline-primary btn-sm");
                    form.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    form.AddContent(42, "Cancel");
                    form.CloseElement();
                    form.AddMarkupContent(43, "\r\n                ");

                    form.OpenElement(44, "button");
                    form.AddAttribute(45, "type", "submit");
                    form.AddAttribute(46, "class", "btn btn-primary btn-sm");
                    // Disabling the button during a save stops repeated clicks from sending
                    // duplicate requests.
                    form.AddAttribute(47, "disabled", IsSaving);
                    if (IsSaving)
                    {
                        form.AddMarkupContent(48, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>\r\n                        ");
                        form.AddMarkupContent(49, "<span>Saving...</span>");
                    }
                    else
                    {
                        form.AddMarkupContent(50, "<span>Save</span>");
                    }
                    form.CloseElement();

                    form.CloseElement();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
