/*
 * Lets a user edit a store's WhatsApp number in a MudBlazor dialog, starting from the number
 * passed in. On save it first checks the format locally, then fetches the store's full settings,
 * replaces only the StoreWhatsAppNumber entry and sends the whole set back as a bulk update. On
 * success it closes the dialog with the saved number as the result, and Cancel closes it with no
 * result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;

public partial class ConfigureWhatsAppPopup : BaseComponent
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public Guid StoreId { get; set; }
    [Parameter] public string? CurrentWhatsAppNumber { get; set; }

    [Inject] private IAPIService ApiService { get; set; } = null!;

    private string _whatsAppNumber = string.Empty;

    protected override void OnInitialized()
    {
        _whatsAppNumber = CurrentWhatsAppNumber ?? string.Empty;
    }

    /// <summary>
    /// Returns an error message, or null when valid; for example "+919876543210" has 12 digits
    /// after the plus and passes, while "9876543210" fails for lacking the plus.
    /// </summary>
    private string? ValidatePhone(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "Required";
        if (!value.StartsWith("+")) return "Add country code (+91)";

        var digits = value.TrimStart('+');
        if (!digits.All(char.IsDigit)) return "Only digits after +";
        // The length counts digits only, after leading plus signs are trimmed.
        if (digits.Length < 10 || digits.Length > 15) return "Invalid";

        return null;
    }

    private async Task Save()
    {
        var validationError = ValidatePhone(_whatsAppNumber);
        if (validationError != null)
        {
            ShowError(validationError, 2500);
            return;
        }

        await RunBusy(async () =>
        {
            // Get full settings first
            var response = await ApiService.GetAsync<ResponseModel<Domain.DTOs.StoreSettingsResponse>>(
                $"api/storesettings/ViewStoreSettings/{StoreId}");

            if (response?.IsSuccess != true || response.Data == null)
            {
                ShowError("Failed to load settings", 2500);
                return;
            }

            // Update only WhatsApp number
            var settings = response.Data.Settings;
            // Writing into the fetched dictionary keeps every other setting, since the bulk update
            // sends the full set back.
            settings["StoreWhatsAppNumber"] = _whatsAppNumber;

            var updateRequest = new Domain.DTOs.BulkUpdateStoreSettingsRequest
            {
                StoreId = StoreId,
                Settings = settings
            };

            var updateResponse = await ApiService.PutAsync<ResponseModel<object>>(
                "api/storesettings/BulkUpdateSettings", updateRequest);

            if (updateResponse?.IsSuccess == true)
            {
                ShowSuccess("WhatsApp number saved", 1500);
                RefreshSettings();
                MudDialog.Close(DialogResult.Ok(_whatsAppNumber));
            }
            else
            {
                // Falls back to a generic message when the response or its message is null.
                ShowError(updateResponse?.Message ?? "Save failed", 2500);
            }
        });
    }

    private void Cancel() => MudDialog.Cancel();
}
