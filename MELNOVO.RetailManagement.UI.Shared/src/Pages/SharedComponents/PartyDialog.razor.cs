/*
 * Shows a form dialog for adding or editing a party and sends the result to the party API. When
 * the component starts, it takes the passed Party object as its form model and fills in missing
 * bank details and country code. Save chooses an update (PUT) or a create (POST) call based on
 * IsEdit and the model's type. On success it closes the dialog with the returned party; on failure
 * it shows an error built from the response.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public partial class PartyDialog : BaseComponent
    {
        /// <summary>
        /// Comes from the hosting MudBlazor dialog; Save and Cancel close the dialog through it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        [Inject] private IAPIService ApiService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }

        [Parameter] public object Party { get; set; }
        [Parameter] public bool IsEdit { get; set; }

        private List<CountryCodeInfo> _countryCodes = CountryCodeHelper.GetCountryCodes();
        /// <summary>
        /// Stays the model when Party is null or not a party type, and then the country code is not
        /// defaulted.
        /// </summary>
        private CreateParty _model = new CreateParty { BankDetails = new BankDetails() };

        private bool IsSaving { get; set; }
        private int _activeTabIndex;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> UserAttributes { get; set; }

        protected override void OnInitialized()
        {
            InitModel();
        }

        private void InitModel()
        {
            if (Party is CreateParty cp)
            {
                // The model is the caller's own object, so form edits change that instance
                // directly, even if the dialog is later cancelled.
                _model = cp;
                // A non-null BankDetails lets the form bind to its fields without null checks.
                _model.BankDetails ??= new BankDetails();
                // Ensure default country code is India (+91) when not set
                if (string.IsNullOrWhiteSpace(_model.CountryCode))
                    _model.CountryCode = "+91";
            }
            else if (Party is UpdateParty up)
            {
                _model = up;
                _model.BankDetails ??= new BankDetails();
                if (string.IsNullOrWhiteSpace(_model.CountryCode))
                    _model.CountryCode = "+91";
            }
        }

        private async Task Save()
        {
            // The finally block clears this flag on every exit, including the early return and any
            // exception thrown by the API call.
            IsSaving = true;
            try
            {
                ResponseModel<GetParty>? res;

                // The PUT is used only when IsEdit is set and the model is an UpdateParty;
                // otherwise the model is posted as a new party.
                if (IsEdit && _model is UpdateParty up)
                    res = await ApiService.PutAsync<ResponseModel<GetParty>>("api/party/EditParty", up);
                else if (_model is CreateParty cp)
                    res = await ApiService.PostAsync<ResponseModel<GetParty>>("api/party/AddParty", cp);
                else
                {
                    Snackbar.Add("Invalid party data", Severity.Error);
                    return;
                }

                // A null response or a false IsSuccess both lead to the error message.
                if (res?.IsSuccess == true)
                {
                    Snackbar.Add(IsEdit ? "Party updated successfully" : "Party created successfully", Severity.Success);
                    MudDialog.Close(DialogResult.Ok(res.Data));
                }
                else
                    Snackbar.Add(BuildErrorMessage(res), Severity.Error);
            }
            finally
            {
                IsSaving = false;
            }
        }

        private static string BuildErrorMessage(ResponseModel<GetParty>? response)
        {
            if (response == null)
                return "Could not reach the server. Check your connection and try again.";

            // Blank entries are dropped, so errors of "Name required", "" and "Phone invalid" give
            // "Name required Phone invalid".
            var specific = response.Errors?
                .Where(e => !string.IsNullOrWhiteSpace(e))
                .ToList();

            if (specific is { Count: > 0 })
                return string.Join(" ", specific);

            return string.IsNullOrWhiteSpace(response.Message)
                ? "Operation failed"
                : response.Message;
        }

        private void Cancel()
        {
            // Closes the dialog without a result, so the caller gets a cancelled result.
            MudDialog.Cancel();
        }
    }
}
