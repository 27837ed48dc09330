namespace MELNOVO.RetailManagement.UI.Shared.Printing;

/// <summary>
/// A receipt laid out as text blocks for a thermal printer: header, bill-to, item rows, totals and
/// footer. Blank optional parts are null and print nothing.
/// </summary>
public sealed class ReceiptDocument
{
    public string ShopName { get; set; } = "";
    public string? ShopGstin { get; set; }
    public string? ShopDrugLicense { get; set; }
    public string Title { get; set; } = "";
    public string? InvoiceNo { get; set; }
    public string? InvoiceDate { get; set; }
    public string? BillToName { get; set; }
    public string? BillToAddress { get; set; }
    public string? BillToGstin { get; set; }
    public string? BillToMobile { get; set; }
    public string? FooterText { get; set; }
    public string? QrPayload { get; set; }
    public List<ReceiptItemRow> Items { get; } = new();
    public List<ReceiptAmountLine> Totals { get; } = new();
}

/// <summary>
/// One barcode label: optional text lines around the barcode, printed Copies times.
/// </summary>
public sealed class BarcodeLabel
{
    public string? HeaderText { get; set; }
    public string BarcodeValue { get; set; } = "";
    public string? Line1Text { get; set; }
    public string? Line2Text { get; set; }
    public int Copies { get; set; } = 1;
}
