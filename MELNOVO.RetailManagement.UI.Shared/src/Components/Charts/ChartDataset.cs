namespace MELNOVO.RetailManagement.UI.Shared.Components.Charts;

/// <summary>
/// One data series of a <see cref="ChartJsChart"/>, named as Chart.js names its dataset options.
/// A colour list, where given, colours each point in turn and wins over the single colour.
/// </summary>
public class ChartDataset
{
    public string Label { get; set; } = string.Empty;
    public List<double> Data { get; set; } = new();
    public string? BackgroundColor { get; set; }
    public string? BorderColor { get; set; }
    public List<string>? BackgroundColors { get; set; }
    public List<string>? BorderColors { get; set; }
    public int? BorderWidth { get; set; }
    public bool? Fill { get; set; }
    public double? Tension { get; set; }
}
