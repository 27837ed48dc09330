/*
 * Wraps the store setup stepper in a MudBlazor dialog with its own title bar, and decides before
 * rendering whether onboarding gets an extra catalog step. OnInitializedAsync runs that check and
 * then sets _ready, which makes BuildRenderTree replace the loading placeholder with the stepper.
 * The stepper reports completion through Finished, which closes or cancels the cascaded dialog
 * instance. The header's close button goes through the captured stepper reference instead of
 * closing the dialog directly. Options gives the dialog settings that match each mode.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using CatalogPickerPage = MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents.CatalogPicker;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Stores
{
    // Shared dialog wrapper for store setup (onboarding) and edit. The panel + stepper body lives in
    // StoreSetupStepper; this wrapper only owns the MudDialog chrome, a lightweight custom header
    // with its own close button, and open semantics.
    // - Click-outside never dismisses; ESC dismisses only in edit mode.
    public class StoreSetupDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the enclosing dialog; Finished uses it to close or cancel.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IAuthorizationService AuthorizationService { get; set; } = null!;

        [Parameter]
        public SetupMode Mode { get; set; }

        /// <summary>
        /// Declared non-null, but it stays null until the stepper has rendered and its reference is
        /// captured, which is why CloseAsync checks it for null.
        /// </summary>
        private StoreSetupStepper _stepper = null!;
        // The stepper body renders only once onboarding's eligibility check has finished.
        private bool _ready;
        // The optional "add your catalog items" step is onboarding only, and it needs catalog access.
        private bool _offerCatalog;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The && short-circuits, so in Edit mode ShouldOfferCatalogAsync never runs and no
                // API call is made.
                _offerCatalog = Mode == SetupMode.Onboarding && await ShouldOfferCatalogAsync();
            }
            catch
            {
                _offerCatalog = false; // any hiccup → simply a shorter stepper, never a blocked setup
            }
            finally
            {
                // Runs on success and on failure, so the loading placeholder is always replaced by
                // the stepper.
                _ready = true;
            }
        }

        private async Task<bool> ShouldOfferCatalogAsync()
        {
            var user = (await AuthStateTask).User;
            // First gate is catalog access for the current user; a false result ends the check
            // before any product query.
            if (!await CatalogApi.CanUseAsync(AuthorizationService, user)) return false;
            // Only a shop whose product list is actually empty gets the step.
            // Fail-closed: on any uncertainty, no step.
            if (!(await AuthorizationService.AuthorizeAsync(user, "ProductsFeature.View")).Succeeded) return false;
            // Asks for one item on page one only to read TotalCount. A count of 0 offers the step;
            // a count of 3, a failed response or a null result each return false.
            var probe = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetProduct>>>>(
                "api/products/ViewProductList?page=1&size=1");
            return probe?.IsSuccess == true && probe.Data is { TotalCount: 0 };
        }

        /// <summary>
        /// CloseButton is off because the title content draws its own close button. For example,
        /// Options(SetupMode.Onboarding) gives CloseOnEscapeKey false.
        /// </summary>
        public static DialogOptions Options(SetupMode mode) => new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            CloseButton = false,
            BackdropClick = false,
            CloseOnEscapeKey = mode == SetupMode.Edit
        };

        /// <summary>
        /// saved true closes with Ok(true); false cancels, so the opener can tell a saved edit from
        /// a dismissal.
        /// </summary>
        private Task Finished(bool saved)
        {
            if (saved) MudDialog.Close(DialogResult.Ok(true));
            else MudDialog.Cancel();
            return Task.CompletedTask;
        }

        // The header's close button hands dismissal over to the stepper.
        private Task CloseAsync() => _stepper is null ? Task.CompletedTask : _stepper.DismissAsync();

        /// <summary>
        /// The sequence numbers are fixed literals, one per render call.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "rm-setup-dialog");
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenElement(3, "div");
                title.AddAttribute(4, "class", "d-flex align-items-center justify-content-between gap-2 rm-setup-dialog-title");
                title.OpenElement(5, "span");
                title.AddAttribute(6, "class", "fw-bold");
                title.AddContent(7, Mode == SetupMode.Onboarding ? "Set up your shop" : "Edit your shop");
                title.CloseElement();
                title.OpenElement(9, "button");
                title.AddAttribute(10, "type", "button");
                title.AddAttribute(11, "class", "btn-close");
                title.AddAttribute(12, "aria-label", "Close");
                // Created with this as receiver, so the dialog re-renders after the stepper
                // handles the dismissal.
                title.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                title.CloseElement();
                title.CloseElement();
            }));
            builder.AddAttribute(14, "DialogContent", (RenderFragment)(content =>
            {
                // Before OnInitializedAsync finishes, only the Loading markup below renders.
                if (_ready)
                {
                    content.OpenComponent<StoreSetupStepper>(15);
                    content.AddComponentParameter(16, "Mode", Mode);
                    content.AddComponentParameter(17, "OnFinished", EventCallback.Factory.Create<bool>(this, Finished));
                    // Null when the catalog step isn't offered; the title parameter is passed
                    // either way.
                    content.AddComponentParameter(18, "ExtraSteps", _offerCatalog ? CatalogStep : null);
                    content.AddComponentParameter(19, "ExtraStepTitle", "Add your items");
                    // Fills _stepper once the stepper renders, which gives CloseAsync something to
                    // call.
                    content.AddComponentReferenceCapture(20, value => _stepper = (StoreSetupStepper)value);
                    content.CloseComponent();
                    return;
                }
                content.AddMarkupContent(21, "<div class=\"text-center text-muted small py-4\"><span class=\"spinner-border spinner-border-sm me-2\" aria-hidden=\"true\"></span>Loading...</div>");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Content for the optional step: help text followed by a CatalogPicker that is given no
        /// parameters.
        /// </summary>
        private RenderFragment CatalogStep => __builder2 =>
        {
            __builder2.OpenElement(22, "div");
            __builder2.AddAttribute(23, "class", "rm-setup-catalog");
            __builder2.AddMarkupContent(24, "<div class=\"rm-setup-help mb-2\">Tick the items you sell and add them in one go &mdash; no typing. This is optional; you can do it later from Items &rarr; Import from catalog.</div>");
            __builder2.OpenComponent<CatalogPickerPage>(25);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        };
    }
}
