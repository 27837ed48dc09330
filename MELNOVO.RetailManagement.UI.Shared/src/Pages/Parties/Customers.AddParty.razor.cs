/*
 * Shows a dialog for creating a new party, and only when the user confirms does it empty both the
 * customer and supplier caches and reload the party list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    [Authorize]
    [Authorize(Policy = "PartyFeature.View")]
    public partial class Customers : BaseComponent, IDisposable
    {
        private async Task OpenAddPartyDialog()
        {
            // Determine the correct party type based on the active tab
            var partyType = _partyTypeTab == "suppliers"
                ? Party.TypeEnum.Supplier
                : _selectedParty?.Type ?? Party.TypeEnum.Customer;

            var newParty = new CreateParty { Type = partyType };

            var parameters = new DialogParameters<PartyDialog>
            {
                { x => x.Party, newParty },
                { x => x.IsEdit, false }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Medium,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<PartyDialog>("Add Party", parameters, options);
            // Awaiting Result suspends this method until the dialog closes.
            var result = await dialog.Result;

            if (result != null && !result.Canceled)
            {
                // Both caches are cleared because the dialog may save a type other than the active
                // tab's.
                _customersCache.Clear();
                _suppliersCache.Clear();
                await LoadParties();
            }
        }
    }
}
