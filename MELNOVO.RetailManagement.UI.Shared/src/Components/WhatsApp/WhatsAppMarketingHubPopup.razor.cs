using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;

/// <summary>
/// The marketing hub that the Parties page's Marketing button and /marketing open: it starts a
/// bulk WhatsApp message to picked customers (SendWhatsAppPopup with its customer picker),
/// pre-filled with a marketing template.
/// </summary>
public partial class WhatsAppMarketingHubPopup : BaseComponent
{
    private const string MarketingTemplate =
        "Hello! 👋\r\n\r\nWe have new arrivals and offers waiting for you. Visit us or reply to this message to know more.\r\n\r\nThank you! 🙏";

    [Inject] private IDialogService DialogService { get; set; } = default!;

    private async Task SendToCustomers()
    {
        var parameters = new DialogParameters<SendWhatsAppPopup>
        {
            { x => x.EnableBulkMode, true },
            { x => x.EnableCustomerPicker, true },
            { x => x.DefaultMessage, MarketingTemplate }
        };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };

        await DialogService.ShowAsync<SendWhatsAppPopup>("Send via WhatsApp", parameters, options);
    }
}
