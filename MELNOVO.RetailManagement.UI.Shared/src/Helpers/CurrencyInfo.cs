namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>A currency the settings page offers: its code, symbol and name.</summary>
public class CurrencyInfo
{
    public string Code { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
