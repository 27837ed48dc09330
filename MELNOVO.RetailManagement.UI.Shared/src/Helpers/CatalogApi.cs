using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

public static class CatalogApi
{
    public const int MinTermLength = 2;

    public static async Task<bool> CanUseAsync(IAuthorizationService auth, System.Security.Claims.ClaimsPrincipal? user)
    {
        try
        {
            if (user?.Identity?.IsAuthenticated != true) return false;
            return (await auth.AuthorizeAsync(user, "ProductsFeature.Add")).Succeeded;
        }
        catch { return false; }
    }

    public static async Task<List<CatalogSegmentInfo>?> SegmentsAsync(IAPIService api)
    {
        try
        {
            var r = await api.GetAsync<ResponseModel<List<CatalogSegmentInfo>>>("api/Catalog/ViewSegments");
            return r?.IsSuccess == true ? r.Data : null;
        }
        catch (Exception ex) { Debug(ex); return null; }
    }

    public static async Task<List<CatalogCategoryCount>?> CategoriesAsync(IAPIService api, string? segment, bool commonOnly)
    {
        try
        {
            var url = "api/Catalog/ViewCategories?commonOnly=" + (commonOnly ? "true" : "false");
            if (!string.IsNullOrWhiteSpace(segment)) url += "&segment=" + Uri.EscapeDataString(segment);
            var r = await api.GetAsync<ResponseModel<List<CatalogCategoryCount>>>(url);
            return r?.IsSuccess == true ? r.Data : null;
        }
        catch (Exception ex) { Debug(ex); return null; }
    }

    public static async Task<CatalogPage> SearchAsync(IAPIService api, string? term, string? segment, string? category, bool commonOnly, int page, int size)
    {
        try
        {
            var url = $"api/Catalog/Search?commonOnly={(commonOnly ? "true" : "false")}&page={Math.Max(1, page)}&size={size}";
            if (!string.IsNullOrWhiteSpace(term)) url += "&term=" + Uri.EscapeDataString(term.Trim());
            if (!string.IsNullOrWhiteSpace(segment)) url += "&segment=" + Uri.EscapeDataString(segment);
            if (!string.IsNullOrWhiteSpace(category)) url += "&category=" + Uri.EscapeDataString(category);
            var r = await api.GetAsync<ResponseModel<PagedResult<List<CatalogItemDto>>>>(url);
            if (r?.IsSuccess != true) return new CatalogPage(new List<CatalogItemDto>(), 0, r?.Message, true);
            return new CatalogPage(r.Data?.Items ?? new List<CatalogItemDto>(), r.Data?.TotalCount ?? 0, r.Message, false);
        }
        catch (Exception ex) { Debug(ex); return new CatalogPage(new List<CatalogItemDto>(), 0, null, true); }
    }

    public static async Task<List<CatalogItemDto>?> SuggestAsync(IAPIService api, string term, int size = 5)
    {
        if ((term ?? string.Empty).Trim().Length < MinTermLength) return new List<CatalogItemDto>();
        var page = await SearchAsync(api, term, null, null, commonOnly: false, page: 1, size: size);
        return page.Failed ? null : page.Items;
    }

    public static async Task<(CatalogImportResult? Result, string? Error)> ImportAsync(IAPIService api, IReadOnlyCollection<Guid> ids)
    {
        try
        {
            var r = await api.PostAsync<ResponseModel<CatalogImportResult>>("api/Catalog/ImportItems", new ImportFromCatalogRequest { Ids = ids.ToList() });
            if (r?.IsSuccess == true && r.Data != null) return (r.Data, null);
            return (null, r?.Message ?? "Could not add the items.");
        }
        catch (Exception ex) { Debug(ex); return (null, "Could not add the items. Please check your internet and try again."); }
    }

    public static async Task<(byte[]? Bytes, string? Error)> ExportExcelAsync(IAPIService api, IReadOnlyCollection<Guid> ids)
    {
        try
        {
            var bytes = await api.PostBytesAsync("api/Catalog/ExportSelected", new ImportFromCatalogRequest { Ids = ids.ToList() });
            return (bytes, null);
        }
        catch (System.Net.Http.HttpRequestException ex) { return (null, ex.Message); }
        catch (Exception ex) { Debug(ex); return (null, "Could not prepare the Excel file. Please check your internet and try again."); }
    }

    public static string Summarize(CatalogImportResult r) =>
        $"{r.Imported} imported, {r.AlreadyExisted} already existed" + (r.Failed > 0 ? $", {r.Failed} failed" : string.Empty);

    public static string DescribeLine(CatalogItemDto i)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(i.Category)) parts.Add(i.Category!);
        if (!string.IsNullOrWhiteSpace(i.Manufacturer)) parts.Add(i.Manufacturer!);
        if (!string.IsNullOrWhiteSpace(i.Composition)) parts.Add(i.Composition!);
        parts.Add($"GST {i.GstRate}%");
        return string.Join(" · ", parts);
    }

    private static void Debug(Exception ex)
    {
#if DEBUG
        Console.WriteLine("[CatalogApi] " + ex);
#endif
    }
}
