using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Shared product-picker query plumbing: one bounded, server-searched query against
/// <c>api/products/ViewProductList</c>, plus single-product lookups by id and barcode.
/// </summary>
public static class ProductPicker
{
    /// <summary>Page size used by every picker.</summary>
    public const int PageSize = 20;

    /// <summary>Keystroke debounce so a rapid typist doesn't fire a query per character.</summary>
    public const int DebounceMs = 250;

    /// <summary>
    /// One bounded page of products matching <paramref name="term"/>. A blank term still
    /// returns the first page. Never throws — a failed fetch returns null.
    /// </summary>
    public static async Task<List<GetProduct>?> SearchAsync(IAPIService api, string? term)
    {
        try
        {
            // Always page 1. The picker shows at most PageSize (20) rows and narrows by search
            // term rather than paging further.
            var url = $"api/products/ViewProductList?page=1&size={PageSize}";
            if (!string.IsNullOrWhiteSpace(term))
                url += $"&searchTerm={Uri.EscapeDataString(term.Trim())}";
            var resp = await api.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<PagedResult<List<GetProduct>>>>(url);
            // An empty list means no matches. Null means the call failed or the response carried
            // no data.
            return resp?.IsSuccess == true ? resp.Data?.Items : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// One product by its primary key. Returns null on any failure rather than throwing.
    /// </summary>
    public static async Task<GetProduct?> GetByIdAsync(IAPIService api, Guid id)
    {
        try
        {
            var resp = await api.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<GetProduct>>($"api/products/ViewProductDetail/{id}");
            return resp?.IsSuccess == true ? resp.Data : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// One product by its exact barcode. Returns null on no-match or any failure.
    /// </summary>
    public static async Task<GetProduct?> GetByBarcodeAsync(IAPIService api, string barcode)
    {
        try
        {
            var resp = await api.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<GetProduct>>(
                $"api/products/ViewProductByBarcode?barcode={Uri.EscapeDataString(barcode.Trim())}");
            return resp?.IsSuccess == true ? resp.Data : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Fetch several products by id concurrently (de-duped, empty ids skipped), keeping only
    /// successful hits.
    /// </summary>
    public static async Task<Dictionary<Guid, GetProduct>> GetByIdsAsync(IAPIService api, IEnumerable<Guid> ids)
    {
        // Distinct means each id is requested once. All requests start together with no limit.
        // Empty input gives an empty dictionary.
        var tasks = ids.Where(i => i != Guid.Empty).Distinct().ToList()
                       .Select(id => GetByIdAsync(api, id));
        var results = await Task.WhenAll(tasks);
        // Failed lookups come back null and are dropped. Keys are the Id of each returned product.
        return results.Where(p => p != null).ToDictionary(p => p!.Id, p => p!);
    }
}

/// <summary>
/// Minimal latest-wins debouncer for an interactive query-as-you-type input: cancels any
/// in-flight delay + request the moment a new keystroke arrives, then only applies the
/// fetched data if not superseded during both the delay and the await — so a slow response
/// can't clobber a newer keystroke's results.
/// </summary>
public sealed class LatestWinsDebouncer
{
    private CancellationTokenSource? _current;

    // Generic so the page passes a Task<the actual product-page type> and `apply` gets it
    // back already typed.
    public async Task RunAsync<T>(int delayMs, Func<Task<T>> fetch, Func<T, Task> apply)
    {
        // The new source becomes _current before the previous one is cancelled, so the older run
        // fails its own check on apply.
        var previous = _current;
        var cts = new CancellationTokenSource();
        _current = cts;
        var ct = cts.Token;
        previous?.Cancel();
        try
        {
            // A delay of zero or less skips the debounce and fetches at once.
            if (delayMs > 0) await Task.Delay(delayMs, ct);
            // fetch gets no token, so cancelling cannot stop a request already sent. Its result is
            // discarded below instead.
            var data = await fetch();
            // apply runs only if neither a newer RunAsync nor Cancel happened during the delay or
            // the fetch.
            if (!ct.IsCancellationRequested && cts == _current) await apply(data);
        }
        catch (OperationCanceledException) { }
        catch (Exception) { }
    }

    /// <summary>Cancel any pending delay/request without running a new fetch — e.g. when a
    /// row click/Enter adds a product directly and stale results must not land afterwards.</summary>
    public void Cancel() { _current?.Cancel(); _current = null; }
}
