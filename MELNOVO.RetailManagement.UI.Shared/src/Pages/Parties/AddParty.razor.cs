using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using static MELNOVO.RetailManagement.Domain.Party;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties;

public partial class AddParty : BaseComponent
{
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IDialogService DialogService { get; set; }

    private bool _dialogOpened;

    /// <summary>
    /// The dialog opens only after the first render, so the loading indicator shows meanwhile.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_dialogOpened)
        {
            // Set before the first await so a later render cannot open a second dialog.
            _dialogOpened = true;
            // The dialog provider dismisses every dialog when the location changes, and this
            // first render runs inside that change; yielding lets the navigation finish first.
            await Task.Yield();
            // Dispatch on component context
            await InvokeAsync(async () =>
            {
                // A fresh party, preset to Supplier.
                var parameters = new DialogParameters<PartyDialog>
                {
                    { x => x.IsEdit, false },
                    { x => x.Party, new Domain.DTOs.CreateParty { Type = TypeEnum.Supplier } }
                };

                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.ExtraLarge,
                    FullWidth = true,
                    CloseOnEscapeKey = true
                };

                var dialog = await DialogService.ShowAsync<PartyDialog>("Add Party", parameters, options);
                // Any close counts, whether saved, cancelled or escaped; navigation follows either
                // way.
                await dialog.Result;

                // Go to the customers list after the dialog closes
                Navigation.NavigateTo("/customers", forceLoad: false, replace: false);
            });
        }
    }
}
