/*
 * Provides the purchase form's actions: Cancel returns to the purchases list, and
 * OpenAddPartyDialog opens a party dialog for a new supplier and, when it is confirmed, reloads
 * the parties and selects the new supplier on the form.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.Domain;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System.Threading.Tasks;
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

public partial class PurchaseForm : BaseComponent
{
    private void Cancel()
    {
        Navigation.NavigateTo("/purchases");
    }

    private async Task OpenAddPartyDialog()
    {
        // The type is set to Supplier before the dialog opens, so the party it creates is a
        // supplier.
        var newSupplier = new CreateParty { Type = Party.TypeEnum.Supplier };
        var parameters = new DialogParameters<PartyDialog>();
        parameters.Add(x => x.Party, newSupplier);
        parameters.Add(x => x.IsEdit, false);

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true
        };

        var dialog = await Dialogs.ShowAsync<PartyDialog>("Add Supplier", parameters, options);
        var result = await dialog.Result;

        // A cancelled dialog, or a result that is not a GetParty, leaves the form unchanged.
        if (result != null && !result.Canceled && result.Data is GetParty newParty)
        {
            // Reload suppliers list and preselect the newly created one
            await LoadParties(null);
            // This runs after the reload, so the selection is made against the refreshed list.
            await OnPartyChanged(newParty);
            StateHasChanged();
        }
    }
}
