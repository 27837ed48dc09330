using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared.Printing;

/// <summary>
/// Raised when another receipt print is already in flight (e.g. a double-tapped Reprint).
/// The caller should treat this as a benign "already printing" state — show a notice —
/// not a real print failure.
/// </summary>
public sealed class PrintAlreadyStartedException : Exception
{
    public PrintAlreadyStartedException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// A printer the user can pick — a paired printer, or a network (Wi-Fi/Ethernet)
/// printer. <see cref="Address"/> is the platform handle passed back to
/// <see cref="IReceiptPrinter"/>; network printers use <c>net:&lt;host&gt;:&lt;port&gt;</c>.
/// </summary>
public sealed record PrinterDevice(string Name, string Address)
{
    /// <summary>Marker prefix on <see cref="Address"/> that flags a network printer.</summary>
    public const string NetworkPrefix = "net:";

    /// <summary>
    /// The prefix match ignores case, so "NET:" also marks a network printer.
    /// </summary>
    public bool IsNetwork => Address.StartsWith(NetworkPrefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>Builds the <see cref="PrinterDevice"/> for a manually-configured network printer.</summary>
    public static PrinterDevice Network(string host, int port) =>
        new($"Wi-Fi {host}:{port}", $"{NetworkPrefix}{host}:{port}");

    /// <summary>Splits a network <see cref="Address"/> (<c>net:host:port</c>) into host + port.</summary>
    public (string Host, int Port) ParseNetwork()
    {
        // A non-network address is parsed as it stands.
        var rest = IsNetwork ? Address[NetworkPrefix.Length..] : Address;
        // The last colon splits host from port, e.g. "net:printer:9101" gives ("printer", 9101).
        var colon = rest.LastIndexOf(':');
        // No colon, or one at the start, returns the whole rest as host with the default port
        // 9100.
        if (colon <= 0)
        {
            return (rest, 9100);
        }
        return (rest[..colon],
            int.TryParse(rest[(colon + 1)..], out var port) && port is > 0 and <= ushort.MaxValue ? port : 9100);
    }
}

/// <summary>
/// A receipt printer the app remembers between bills, so the cashier isn't asked to
/// pick one every time.
/// </summary>
public sealed record SavedPrinterSelection(string Name, string Address, PaperWidth Width)
{
    /// <summary>
    /// The paper width is not part of the device, so callers pass it separately.
    /// </summary>
    public PrinterDevice ToDevice() => new(Name, Address);
}

/// <summary>
/// Sends a <see cref="ReceiptDocument"/> to a thermal printer.
/// </summary>
public interface IReceiptPrinter
{
    /// <summary>Whether this build can actually drive a thermal printer.</summary>
    bool IsSupported { get; }

    /// <summary>Paired printers.</summary>
    Task<IReadOnlyList<PrinterDevice>> GetPairedPrintersAsync();

    /// <summary>Network (Wi-Fi/Ethernet) printers found on the local network.</summary>
    Task<IReadOnlyList<PrinterDevice>> ScanNetworkPrintersAsync();

    /// <summary>Prints a receipt.</summary>
    Task PrintAsync(ReceiptDocument document, PrinterDevice device, PaperWidth width);

    /// <summary>Prints barcode/price labels.</summary>
    Task PrintBarcodeLabelsAsync(IReadOnlyList<BarcodeLabel> labels, PrinterDevice device, PaperWidth width);

    /// <summary>Prints a short test page.</summary>
    Task PrintTestPageAsync(PrinterDevice device, PaperWidth width);

    /// <summary>The remembered printer, or null before the cashier has ever chosen one.</summary>
    Task<SavedPrinterSelection?> GetSavedSelectionAsync();

    /// <summary>Persists the printer + paper width for next time.</summary>
    Task SaveSelectionAsync(PrinterDevice device, PaperWidth width);
}

/// <summary>
/// Builds a <see cref="ReceiptDocument"/> from a sales record.
/// </summary>
public static class ReceiptDocumentFactory
{
    /// <summary>
    /// Amounts use the given symbol and N2 under the current culture, e.g. 1234.5 gives "₹1,234.50"
    /// in an en-US culture.
    /// </summary>
    public static ReceiptDocument FromSales(GetSales sales, string currencySymbol = "₹")
    {
        ArgumentNullException.ThrowIfNull(sales);

        string Money(decimal v) => $"{currencySymbol}{v:N2}";
        var creditNote = sales.SalesType == SalesTypeEnum.CreditNote;

        var doc = new ReceiptDocument
        {
            ShopName = string.IsNullOrWhiteSpace(sales.Store?.StoreName) ? "Store" : sales.Store!.StoreName!.Trim(),
            ShopGstin = string.IsNullOrWhiteSpace(sales.StoreGSTIN) ? null : sales.StoreGSTIN,
            ShopDrugLicense = string.IsNullOrWhiteSpace(sales.StoreDrugLicenseNo) ? null : sales.StoreDrugLicenseNo,
            Title = TitleFor(sales.SalesType),
            InvoiceNo = sales.InvoiceNo,
            InvoiceDate = sales.InvoiceDate == default ? null : sales.InvoiceDate.ToString("dd/MM/yyyy"),
            BillToName = string.IsNullOrWhiteSpace(sales.Party?.Name) ? null : sales.Party!.Name,
            BillToAddress = string.IsNullOrWhiteSpace(sales.Party?.Address) ? null : sales.Party!.Address,
            BillToGstin = string.IsNullOrWhiteSpace(sales.Party?.GSTIN) ? null : sales.Party!.GSTIN,
            BillToMobile = MobileDisplay(sales.Party?.CountryCode, sales.Party?.Mobile),
            // Bill notes print in the footer.
            FooterText = string.IsNullOrWhiteSpace(sales.Notes) ? null : sales.Notes,
            QrPayload = string.IsNullOrWhiteSpace(sales.PaymentLink) ? null : sales.PaymentLink,
        };

        // A null detail list gives a receipt with no item rows.
        foreach (var d in sales.SalesDetails ?? new List<AddSalesDetail>())
        {
            // Use the saved line total, else recompute it.
            var lineTotal = d.LineTotal > 0m
                ? d.LineTotal
                : d.GetLineTotal(sales.AdditionalDiscount);

            // Print the HSN code and batch as a small inline tag after the name,
            // only when present so a plain line stays unchanged.
            string? meta = null;
            // C# treats null as empty in concatenation, so the first tag needs no null check, e.g.
            // "[HSN:1234] [Batch:B1]". Meta stays null when neither is present.
            if (!string.IsNullOrWhiteSpace(d.HSNCode))
                meta += $"[HSN:{d.HSNCode}]";
            if (!string.IsNullOrWhiteSpace(d.BatchDisplay))
                meta += (meta is null ? "" : " ") + $"[Batch:{d.BatchDisplay}]";

            doc.Items.Add(new ReceiptItemRow
            {
                Name = d.ProductName ?? "",
                Meta = meta,
                QtyPrice = $"{d.Quantity} x {d.UnitPrice.ToString("N2")}",
                Amount = Money(lineTotal)
            });
        }

        if (sales.ItemDiscountTotal > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "Discount", Amount = "-" + Money(sales.ItemDiscountTotal) });
        }
        // CGST and SGST print as a pair keyed on CGST. IGST and plain Tax print only when the
        // kinds before them are zero, so only one tax block appears.
        if (sales.TotalCGST > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "CGST", Amount = Money(sales.TotalCGST) });
            doc.Totals.Add(new ReceiptAmountLine { Label = "SGST", Amount = Money(sales.TotalSGST) });
        }
        else if (sales.TotalIGST > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "IGST", Amount = Money(sales.TotalIGST) });
        }
        else if (sales.TotalTax > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "Tax", Amount = Money(sales.TotalTax) });
        }

        // Round-off may be negative and prints with its sign, e.g. -0.4 gives "₹-0.40".
        if (sales.RoundOff != 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "Round-off", Amount = Money(sales.RoundOff) });
        }

        // TOTAL always prints, and the lines after it show how it was settled.
        doc.Totals.Add(new ReceiptAmountLine { Label = "TOTAL", Amount = Money(sales.GrandTotal), Emphasize = true });

        // Only credit notes show the part of the total set against the party's balance.
        if (creditNote && sales.AdjustedToBalance > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = "Due Adjustment", Amount = "-" + Money(sales.AdjustedToBalance) });
        }
        if (sales.PaidAmount > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = creditNote ? "Cash Refunded" : "Paid", Amount = Money(sales.PaidAmount) });
        }
        // Clamped at zero, so overpayment prints no balance line. Example: a credit note of 500
        // with 200 adjusted and 100 refunded leaves 200 still to refund.
        var balance = creditNote
            ? Math.Max(0m, sales.GrandTotal - sales.AdjustedToBalance - sales.PaidAmount)
            : Math.Max(0m, sales.GrandTotal - sales.PaidAmount);
        if (balance > 0m)
        {
            doc.Totals.Add(new ReceiptAmountLine { Label = creditNote ? "Still to Refund" : "Balance Due", Amount = Money(balance), Emphasize = true });
        }

        return doc;
    }

    // Receipt heading per sales type, with the generic invoice as the fallback.
    private static string TitleFor(SalesTypeEnum type) => type switch
    {
        SalesTypeEnum.TaxInvoice => "TAX INVOICE",
        SalesTypeEnum.Proforma => "PROFORMA INVOICE",
        SalesTypeEnum.CreditNote => "CREDIT NOTE",
        _ => "INVOICE"
    };

    /// <summary>
    /// The country code gets exactly one leading plus, e.g. "44" or "+44" both print as "+44 "
    /// before the number. Without a code the number prints alone, and a blank number prints
    /// nothing.
    /// </summary>
    private static string? MobileDisplay(string? countryCode, string? mobile)
    {
        if (string.IsNullOrWhiteSpace(mobile)) return null;
        return string.IsNullOrWhiteSpace(countryCode) ? mobile : $"+{countryCode!.TrimStart('+')} {mobile}";
    }
}

/// <summary>One item line on a printed receipt.</summary>
public sealed class ReceiptItemRow
{
    public string Name { get; set; } = "";
    public string? Meta { get; set; }
    public string QtyPrice { get; set; } = "";
    public string Amount { get; set; } = "";
}

/// <summary>One label/amount line in the totals block of a printed receipt.</summary>
public sealed class ReceiptAmountLine
{
    public string Label { get; set; } = "";
    public string Amount { get; set; } = "";
    public bool Emphasize { get; set; }
}

/// <summary>No-op printer for hosts without a thermal printer service (web).</summary>
public sealed class NoOpReceiptPrinter : IReceiptPrinter
{
    /// <summary>
    /// Reports unsupported so callers can hide printing. Every print completes with no output, and
    /// no selection is ever remembered.
    /// </summary>
    public bool IsSupported => false;

    public Task<IReadOnlyList<PrinterDevice>> GetPairedPrintersAsync()
        => Task.FromResult<IReadOnlyList<PrinterDevice>>(Array.Empty<PrinterDevice>());

    public Task<IReadOnlyList<PrinterDevice>> ScanNetworkPrintersAsync()
        => Task.FromResult<IReadOnlyList<PrinterDevice>>(Array.Empty<PrinterDevice>());

    public Task PrintAsync(ReceiptDocument document, PrinterDevice device, PaperWidth width)
        => Task.CompletedTask;

    public Task PrintBarcodeLabelsAsync(IReadOnlyList<BarcodeLabel> labels, PrinterDevice device, PaperWidth width)
        => Task.CompletedTask;

    public Task PrintTestPageAsync(PrinterDevice device, PaperWidth width) => Task.CompletedTask;

    public Task<SavedPrinterSelection?> GetSavedSelectionAsync() => Task.FromResult<SavedPrinterSelection?>(null);

    public Task SaveSelectionAsync(PrinterDevice device, PaperWidth width) => Task.CompletedTask;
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
