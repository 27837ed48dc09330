#pragma warning disable 1998
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    using System;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.AspNetCore.WebUtilities;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.JSInterop;
    using MudBlazor;
    using MELNOVO.RetailManagement.Domain;
    using MELNOVO.RetailManagement.Domain.CommonModels;
    using MELNOVO.RetailManagement.Domain.DTOs;
    using MELNOVO.RetailManagement.UI.Shared.Common;
    using MELNOVO.RetailManagement.UI.Shared.RestServices;

    public partial class Customers : BaseComponent , IDisposable
    {
    }
}
#pragma warning restore 1998
