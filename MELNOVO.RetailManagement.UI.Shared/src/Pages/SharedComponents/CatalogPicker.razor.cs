/*
 * Lets a permitted user search a catalog by section, category, term and a common-only flag, tick
 * items, and then either import them into the store in chunks or export them as an Excel file.
 * Initialization checks permission, then loads sections and categories before the first search.
 * Each search increments _version. Search, load-more and select-all results compare the version
 * they captured with _version before writing, so a reply that arrives after a newer search is
 * dropped. Ticked ids live in _selected, which download and import read; import removes ids chunk
 * by chunk and then reloads the list and raises OnImported.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

/// <summary>
/// Browse the shared catalog and import the ticked items into the caller's store,
/// or download them as an Excel sheet in the Items → Import format.
/// </summary>
public partial class CatalogPicker : BaseComponent
{
    /// <summary>
    /// Caps how many rows a category-wide select pulls and ticks; a category total above this needs
    /// confirmation first.
    /// </summary>
    internal const int SelectAllMax = 500;
    private const int PageSize = 50;
    private const int FetchPageSize = 100;
    /// <summary>
    /// Import batch size; for example, 450 selected ids go out as 200, 200 and 50.
    /// </summary>
    private const int ImportChunk = 200;
    /// <summary>
    /// Downloads are refused when more ids than this are selected; nothing is trimmed.
    /// </summary>
    private const int CatalogService_ExportMax = 500;

    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private IAuthorizationService AuthorizationService { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IShareService ShareService { get; set; } = default!;

    [Parameter] public EventCallback<CatalogImportResult> OnImported { get; set; }

    /// <summary>
    /// Stays true until the permission check and initial loads end, even when they throw, because
    /// OnInitializedAsync clears it in a finally.
    /// </summary>
    private bool _checking = true;
    private bool _allowed;

    private List<CatalogSegmentInfo> _segments = new();
    private List<CatalogCategoryCount> _categories = new();
    private string? _segment;
    private string? _category;
    private string _term = string.Empty;
    private bool _commonOnly = true;
    private int _total;
    private List<CatalogItemDto> _items = new();
    private int _page = 1;
    /// <summary>
    /// Only SearchAsync increments this; the other async paths capture it and compare it after
    /// awaiting.
    /// </summary>
    private int _version;
    private bool _loading;
    private bool _loadingMore;
    private bool _loadFailed;
    private readonly LatestWinsDebouncer _debounce = new();
    /// <summary>
    /// Each instance gets its own id string: the prefix plus the first 8 hex characters of a new
    /// GUID.
    /// </summary>
    private readonly string _commonId = "cat-common-" + Guid.NewGuid().ToString("N")[..8];

    private readonly HashSet<Guid> _selected = new();
    private bool _selectingAll;
    private bool _confirmSelectAll;
    /// <summary>
    /// Holds the search total when a category is chosen, otherwise 0.
    /// </summary>
    private int _selectAllCap;

    private bool _importing;
    private bool _downloading;
    private string _progress = string.Empty;
    private string? _resultMessage;
    private bool _resultIsError;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // When not allowed, it returns before loading sections and categories, and the finally
            // still clears _checking.
            _allowed = await CatalogApi.CanUseAsync(AuthorizationService, (await AuthStateTask).User);
            if (!_allowed) return;

            _segments = await CatalogApi.SegmentsAsync(ApiService) ?? new List<CatalogSegmentInfo>();
            await LoadCategoriesAsync();
        }
        finally
        {
            _checking = false;
        }

        // The first search runs outside the try, so a failure there does not affect _checking.
        if (_allowed) await SearchAsync(debounceMs: 0);
    }

    private string SearchPlaceholder =>
        CatalogSegments.SearchPlaceholder(_segments.Select(s => s.Key).ToList());

    /// <summary>
    /// With common-only off and no category, a term under two characters after trimming (" a "
    /// becomes "a") yields an empty page instead of a request.
    /// </summary>
    private bool NeedsMoreLetters =>
        !_commonOnly && string.IsNullOrEmpty(_category) && _term.Trim().Length < 2;

    private string CategoryLabel =>
        !string.IsNullOrWhiteSpace(_category) ? _category : "this category";

    // ---------------- search / filters ----------------

    private Task OnTermInput(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? string.Empty;
        // The task is not awaited; each keystroke starts a new search with a 250 ms delay, and the
        // version check drops older replies.
        _ = SearchAsync(debounceMs: 250);
        return Task.CompletedTask;
    }

    /// <summary>Enter runs the search now instead of waiting out the debounce.</summary>
    private Task OnSearchKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e) =>
        e.Key == "Enter" ? SearchAsync(debounceMs: 0) : Task.CompletedTask;

    /// <summary>
    /// Changing the section resets the category, since the category names differ
    /// per section.
    /// </summary>
    private async Task SetSegmentAsync(string? segment)
    {
        _segment = segment;
        // Cleared before the reload so the search never pairs the new section with a category from
        // the old one.
        _category = null;
        await LoadCategoriesAsync();
        await SearchAsync(debounceMs: 0);
    }

    private async Task OnCategoryChanged(ChangeEventArgs e)
    {
        string? value = e.Value?.ToString();
        _category = string.IsNullOrEmpty(value) ? null : value;
        await SearchAsync(debounceMs: 0);
    }

    private async Task OnCommonChanged(ChangeEventArgs e)
    {
        // The event value may arrive as a bool or as the string "true", so both are accepted.
        _commonOnly = e.Value is bool b ? b :
            string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        string? keep = _category;
        await LoadCategoriesAsync();
        // Keeps the previous category only if the reloaded list for the new flag still contains
        // it.
        _category = _categories.Any(c => c.Category == keep) ? keep : null;
        await SearchAsync(debounceMs: 0);
    }

    private async Task LoadCategoriesAsync() =>
        _categories = await CatalogApi.CategoriesAsync(ApiService, _segment, _commonOnly)
            ?? new List<CatalogCategoryCount>();

    private Task SearchAsync(int debounceMs)
    {
        // A new search voids any standing offer to select a whole category.
        _confirmSelectAll = false;
        // Captured before the delay; the apply callback compares it with _version so an older
        // search cannot overwrite a newer one.
        int version = ++_version;
        _loadFailed = false;
        _loading = true;
        // Renders the loading state right away, before any debounce delay runs.
        StateHasChanged();
        return _debounce.RunAsync(debounceMs,
            async () => NeedsMoreLetters
                ? CatalogPage.Empty()
                : await CatalogApi.SearchAsync(ApiService, _term, _segment, _category, _commonOnly,
                    page: 1, size: PageSize),
            page =>
            {
                if (version != _version) return Task.CompletedTask;
                _loading = false;
                _loadFailed = page.Failed;
                _items = page.Items;
                _total = page.Total;
                _page = 1;
                // Select-all is only meaningful once a single category is chosen.
                _selectAllCap = !string.IsNullOrEmpty(_category) ? page.Total : 0;
                StateHasChanged();
                return Task.CompletedTask;
            });
    }

    private async Task LoadMoreAsync()
    {
        if (_loadingMore) return;
        // Load-more does not bump the version, so a new search started mid-request makes this
        // reply stale.
        int version = _version;
        _loadingMore = true;
        try
        {
            CatalogPage next = await CatalogApi.SearchAsync(ApiService, _term, _segment, _category,
                _commonOnly, page: _page + 1, size: PageSize);
            if (version != _version) return;            // a newer search already happened
            if (next.Failed)
            {
                // _page is not advanced on failure, so the next attempt asks for the same page
                // again.
                _loadFailed = true;
                return;
            }
            _page++;
            // Duplicates are possible if the catalog changes between pages — dedupe.
            var have = _items.Select(i => i.Id).ToHashSet();
            // For example, if 50 rows are loaded and the next page repeats two of them, only the
            // 48 new ids are appended.
            _items = _items.Concat(next.Items.Where(i => !have.Contains(i.Id))).ToList();
        }
        finally
        {
            _loadingMore = false;
            StateHasChanged();
        }
    }

    // ---------------- selection ----------------

    private void Toggle(CatalogItemDto item, ChangeEventArgs e)
    {
        bool ticked = e.Value is bool b ? b :
            string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        // Rows already added can never be ticked; unticking, or ticking a locked row, removes the
        // id.
        if (ticked && !item.AlreadyAdded) _selected.Add(item.Id);
        else _selected.Remove(item.Id);
    }

    private void SelectAllShown()
    {
        // Only rows loaded so far are ticked, not the full category.
        foreach (CatalogItemDto item in _items.Where(i => !i.AlreadyAdded))
            _selected.Add(item.Id);
    }

    private void ClearSelection()
    {
        _selected.Clear();
        // Clearing also hides the last result message.
        _resultMessage = null;
    }

    private async Task OnSelectAllInCategoryClicked()
    {
        // Over the cap this only sets the confirm flag and stops; SelectAllInCategoryAsync does
        // the fetching and clears the flag.
        if (_total > SelectAllMax)
        {
            _confirmSelectAll = true;
            return;
        }
        await SelectAllInCategoryAsync();
    }

    /// <summary>
    /// Pulls the category page by page until it has matched rows — either the
    /// category's real size or SelectAllMax, whichever is smaller — and ticks
    /// them. Versioned so a search or filter change mid-way simply ends it.
    /// </summary>
    private async Task SelectAllInCategoryAsync()
    {
        if (_selectingAll) return;
        _selectingAll = true;
        _confirmSelectAll = false;
        int version = _version;
        try
        {
            var collected = new List<CatalogItemDto>();
            int page = 1;
            // For a total of 230, pages of 100, 100 and 30 bring collected to 230 and the loop
            // breaks. For a total of 800, five pages reach 500 and the loop condition ends it.
            while (collected.Count < SelectAllMax)
            {
                CatalogPage result = await CatalogApi.SearchAsync(ApiService, _term, _segment, _category,
                    _commonOnly, page: page, size: FetchPageSize);
                if (result.Failed)
                {
                    _resultMessage = "Could not load the whole category. Try again.";
                    _resultIsError = true;
                    // Rows gathered before the failure are still ticked below, unless a newer
                    // search has started.
                    break;
                }
                collected.AddRange(result.Items);
                if (result.Items.Count == 0 || collected.Count >= result.Total) break;
                page++;
            }
            // The whole collection is discarded if a search or filter change happened while the
            // pages were loading.
            if (version != _version) return;

            // Take enforces the cap, and already-added rows are skipped as in Toggle.
            foreach (CatalogItemDto item in collected.Take(SelectAllMax).Where(i => !i.AlreadyAdded))
                _selected.Add(item.Id);
        }
        finally
        {
            _selectingAll = false;
            StateHasChanged();
        }
    }

    // ---------------- excel download ----------------

    /// <summary>
    /// Downloads the selected items as an Excel sheet in the Items → Import format,
    /// so the prices can be filled in and the sheet uploaded.
    /// </summary>
    private async Task DownloadExcelAsync()
    {
        // Blocks re-entry while an import or download is running, and does nothing with an empty
        // selection.
        if (_importing || _downloading || _selected.Count == 0) return;

        // For example, 501 selected ids are refused with a message, and the selection is left
        // untouched.
        if (_selected.Count > CatalogService_ExportMax)
        {
            _resultMessage = $"Download at most {CatalogService_ExportMax} items at a time — you have {_selected.Count:N0} selected.";
            _resultIsError = true;
            return;
        }

        _downloading = true;
        _resultMessage = null;
        _resultIsError = false;
        StateHasChanged();
        try
        {
            var (file, error) = await CatalogApi.ExportExcelAsync(ApiService, _selected.ToList());
            // A null file means the export failed; the returned error text is shown, or a generic
            // one if none was given.
            if (file is null)
            {
                _resultMessage = error ?? "Could not prepare the Excel file.";
                _resultIsError = true;
                return;
            }

            // Use the native share/save sheet where available; an empty path means
            // nothing was saved, so no message is shown.
            if (ShareService.IsNativeShareSupported)
            {
                string path = await ShareService.SaveFileToFileSystemAsync(
                    file, "ValleRia-catalog-items.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                _resultMessage = string.IsNullOrEmpty(path)
                    ? null
                    : $"Saved to {path}. Fill the yellow prices, then upload it from Items → Import.";
                return;
            }

            // In the browser path, a JS module is loaded, handed the bytes to save, and then
            // disposed.
            var module = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
            await module.InvokeVoidAsync("downloadBytesAsFile", file, "ValleRia-catalog-items.xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            await module.DisposeAsync();

            _resultMessage = "Excel downloaded. Fill the yellow prices, then upload it from Items → Import.";
        }
        catch (Exception ex)
        {
            // Any exception from the export, save or JS calls ends up here as an error message.
            _resultMessage = $"Could not download the file: {ex.Message}";
            _resultIsError = true;
        }
        finally
        {
            _downloading = false;
            StateHasChanged();
        }
    }

    // ---------------- import ----------------

    private async Task ImportAsync()
    {
        if (_importing || _selected.Count == 0) return;
        // The ids are copied first because _selected is modified inside the loop.
        List<Guid> ids = _selected.ToList();
        int total = ids.Count;

        var combined = new CatalogImportResult();
        string? stopped = null;
        int processed = 0;

        _importing = true;
        _resultMessage = null;
        _resultIsError = false;
        try
        {
            // Chunked so progress can be shown and a failure on one chunk
            // doesn't lose the chunks already added.
            foreach (var chunk in ids.Chunk(ImportChunk))
            {
                // Shows the count done before this chunk: for 450 ids, "0 of 450", then "200 of
                // 450", then "400 of 450".
                _progress = $"Adding {processed:N0} of {total:N0}…";
                StateHasChanged();

                var (result, failure) = await CatalogApi.ImportAsync(ApiService, chunk);
                if (result is null)
                {
                    // The first failed chunk stops the loop; later chunks are not sent and their
                    // ids stay selected.
                    stopped = failure;
                    break;
                }

                combined.Imported += result.Imported;
                combined.AlreadyExisted += result.AlreadyExisted;
                combined.Failed += result.Failed;
                combined.Products.AddRange(result.Products);
                combined.Messages.AddRange(result.Messages);

                // Ids leave the selection only after their chunk succeeded.
                foreach (Guid id in chunk) _selected.Remove(id);
                processed += chunk.Length;
            }

            string summary = CatalogApi.Summarize(combined);
            if (stopped is not null)
            {
                // For example, with 450 ids and a failed second chunk, processed is 200 and the
                // message reports 250 still selected.
                _resultMessage = $"{summary}. Stopped: {stopped} {total - processed:N0} item(s) are still selected — tap Add to try again.";
                _resultIsError = true;
            }
            else
            {
                _resultMessage = summary;
                // Marked as an error whenever any chunk reported failed rows, even though the loop
                // finished.
                _resultIsError = combined.Failed > 0;
            }

            // Nothing is reloaded or reported when no chunk succeeded.
            if (processed > 0)
            {
                // Already-added rows just became locked; reload so they look it.
                await LoadCategoriesAsync();
                await SearchAsync(debounceMs: 0);
                // Callers receive the combined counts, products and messages from all successful
                // chunks.
                await OnImported.InvokeAsync(combined);
            }
        }
        finally
        {
            _importing = false;
            _progress = string.Empty;
            StateHasChanged();
        }
    }

    public override ValueTask DisposeAsync()
    {
        // Cancels any pending debounced search before the base class disposes.
        _debounce.Cancel();
        return base.DisposeAsync();
    }
}
