using System.Security.Claims;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Resolves the <see cref="IndustryTypeEnum"/> for a user's current store (the
/// <c>StoreId</c> claim + <c>api/store/ViewStoreDetail/{id}</c> lookup).
///
/// Returns null (caller falls back to its own default) when the claim is missing or the
/// lookup fails.
/// </summary>
public static class StoreIndustryLoader
{
    public static async Task<IndustryTypeEnum?> LoadAsync(IAPIService api, ClaimsPrincipal? user)
    {
        try
        {
            var storeIdStr = user?.FindFirst("StoreId")?.Value;
            // A missing or non-Guid StoreId claim returns null without any request.
            if (!Guid.TryParse(storeIdStr, out var storeId)) return null;
            var resp = await api.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
            // A failed response, missing data and any exception all give null, so the caller
            // cannot tell them apart.
            return resp?.IsSuccess == true && resp.Data != null ? resp.Data.IndustryType : null;
        }
        catch { return null; }
    }
}
