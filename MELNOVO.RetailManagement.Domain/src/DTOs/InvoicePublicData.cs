namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// What a shared invoice link shows: the document and how to print it.
/// </summary>
public class InvoicePublicData
{
    public string Template { get; set; } = "Modern";
    public string Color { get; set; } = "Blue";
    public string PrintType { get; set; } = "a4";
    public bool ShowStatusSeal { get; set; } = true;
    public GetSales? SalesData { get; set; }
    public GetPurchase? PurchaseData { get; set; }
}
