using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties;

/// <summary>
/// /marketing (the mobile menu's Marketing item): opens the same marketing hub as the Parties
/// page's Marketing button, then goes to the parties list, as AddParty does with its dialog.
/// </summary>
public partial class Marketing : BaseComponent
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (!firstRender) return;
        // As in AddParty: the navigation that led here would dismiss a dialog opened before it ends.
        await Task.Yield();

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<WhatsAppMarketingHubPopup>("WhatsApp Marketing", options);
        await dialog.Result;
        Navigation.NavigateTo("/customers");
    }
}
