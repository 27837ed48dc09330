using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Printing;

/// <summary>
/// Thermal receipt printer channel.
/// </summary>
public interface IReceiptPrinter
{
    /// <summary>True only on platforms where the implementation can actually enumerate
    /// and print to a thermal printer right now.</summary>
    bool IsSupported { get; }

    /// <summary>List printers already paired with the device.</summary>
    Task<IReadOnlyList<PrinterDevice>> GetPairedPrintersAsync();

    /// <summary>Scan the local network for printers.</summary>
    Task<IReadOnlyList<PrinterDevice>> ScanNetworkPrintersAsync();

    /// <summary>Send a receipt to the given printer at the given paper width.</summary>
    Task PrintAsync(ReceiptDocument document, PrinterDevice device, PaperWidth width);

    /// <summary>Send barcode labels to the given printer.</summary>
    Task PrintBarcodeLabelsAsync(IReadOnlyList<BarcodeLabel> labels, PrinterDevice device, PaperWidth width);

    /// <summary>Prints a tiny test page.</summary>
    Task PrintTestPageAsync(PrinterDevice device, PaperWidth width);

    /// <summary>What the user picked last time, or null if nothing saved.</summary>
    Task<SavedPrinterSelection?> GetSavedSelectionAsync();

    /// <summary>Saves the printer + paper-width choice so it can be auto-selected next time.</summary>
    Task SaveSelectionAsync(PrinterDevice device, PaperWidth width);
}

/// <summary>Thermal paper roll width.</summary>
public enum PaperWidth
{
    /// <summary>
    /// Mm58 comes first and is 0, so a default PaperWidth is 58 mm. The width is passed separately
    /// from the device, so one printer can be used with either roll width.
    /// </summary>
    Mm58,
    Mm80,
}
