/*
 * Adds two private fields to the customers page component, which routes at /customers or
 * /customers/{PartyId} with a guid constraint and requires an authenticated user who satisfies the
 * PartyFeature.View policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Domain.Forms.Filters;
using MELNOVO.RetailManagement.Domain.Icons;
using MELNOVO.RetailManagement.UI.Shared.Common;
using System.Net.Http.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    [Authorize]
    [Authorize(Policy = "PartyFeature.View")]
    [Route("/customers")]
    [Route("/customers/{PartyId:guid}")]
    public partial class Customers : BaseComponent, IDisposable
    {
        GetParty _selectedParty;
        Domain.DTOs.SalesSummary _partySummary;
    }
}
