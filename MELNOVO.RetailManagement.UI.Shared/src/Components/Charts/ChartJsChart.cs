/*
 * Renders a div of fixed pixel height holding a canvas and captures a reference to the canvas.
 * After each render it builds a Chart.js config from the parameters and passes it to the
 * JavaScript function chartInterop.render. Each dataset becomes an options dictionary holding only
 * the values that were set. On disposal it calls chartInterop.destroy for the same canvas, but
 * only once a render call has completed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Charts;

/// <summary>
/// Draws a Chart.js chart on a canvas of the given height. The chart is drawn anew after every
/// render, so new labels or datasets show at once; it is destroyed with the component.
/// </summary>
public class ChartJsChart : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string ChartType { get; set; } = "bar";
    [Parameter] public List<string> Labels { get; set; } = new();
    [Parameter] public List<ChartDataset> Datasets { get; set; } = new();
    [Parameter] public int Height { get; set; } = 300;

    private ElementReference _canvas;
    private bool _drawn;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Chart.js, with responsive true and maintainAspectRatio false, fills this positioned
        // parent, so the chart takes exactly Height pixels, 300 by default.
        builder.AddAttribute(1, "style", $"position:relative;height:{Height}px");
        builder.OpenElement(2, "canvas");
        // The reference is filled in during rendering, so it is usable only after render, which is
        // where OnAfterRenderAsync reads it.
        builder.AddElementReferenceCapture(3, r => _canvas = r);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var config = new Dictionary<string, object?>
        {
            ["type"] = ChartType,
            ["data"] = new Dictionary<string, object?>
            {
                ["labels"] = Labels,
                ["datasets"] = Datasets.Select(ToOptions).ToList(),
            },
            ["options"] = new Dictionary<string, object?> { ["responsive"] = true, ["maintainAspectRatio"] = false },
        };
        await JS.InvokeVoidAsync("chartInterop.render", _canvas, config);
        // Set after the awaited call returns, so disposal skips destroy when no chart was ever
        // drawn.
        _drawn = true;
    }

    private static Dictionary<string, object?> ToOptions(ChartDataset d)
    {
        var options = new Dictionary<string, object?> { ["label"] = d.Label, ["data"] = d.Data };
        // With BackgroundColors ["red","blue"] and BackgroundColor "grey", the key gets the list;
        // with only "grey" it gets the string; with neither, the key is left out and Chart.js uses
        // its default.
        if (d.BackgroundColors is not null || d.BackgroundColor is not null)
            options["backgroundColor"] = (object?)d.BackgroundColors ?? d.BackgroundColor;
        if (d.BorderColors is not null || d.BorderColor is not null)
            options["borderColor"] = (object?)d.BorderColors ?? d.BorderColor;
        if (d.BorderWidth is not null) options["borderWidth"] = d.BorderWidth;
        if (d.Fill is not null) options["fill"] = d.Fill;
        if (d.Tension is not null) options["tension"] = d.Tension;
        return options;
    }

    public async ValueTask DisposeAsync()
    {
        if (!_drawn) return;
        // The JavaScript side can already be gone when the component is disposed; that exception
        // is ignored so disposal does not fail.
        try { await JS.InvokeVoidAsync("chartInterop.destroy", _canvas); }
        catch (JSDisconnectedException) { }
    }
}
