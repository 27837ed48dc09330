namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// GSTR-1 for a period: the outward supplies in the return's tables (4A B2B, 5A B2C large,
/// 7 B2C others, 9B credit notes, 12 HSN summary, 13 documents issued) and their totals.
/// </summary>
public class Gstr1Report
{
    public string? SellerGSTIN { get; set; }
    public string? SellerLegalName { get; set; }
    public string? Period { get; set; }
    public decimal TotalTaxableValue { get; set; }
    public int TotalInvoices { get; set; }
    public decimal TotalTax { get; set; }
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    /// <summary>Sent positive; the page shows it with a minus.</summary>
    public decimal CreditNoteTaxableValue { get; set; }
    public decimal CreditNoteTax { get; set; }
    public int CreditNoteCount { get; set; }
    public decimal NetTaxableValue { get; set; }
    public decimal NetTax { get; set; }
    public List<Gstr1B2BLine> B2BLines { get; set; } = [];
    public List<Gstr1B2CLargeLine> B2CLargeLines { get; set; } = [];
    public List<Gstr1B2CSmallLine> B2CSmallLines { get; set; } = [];
    public List<Gstr1CreditNoteLine> CreditNoteLines { get; set; } = [];
    public List<Gstr1HsnLine> HsnLines { get; set; } = [];
    public List<Gstr1DocumentLine> DocumentLines { get; set; } = [];
}

/// <summary>Table 4A: one row per invoice per tax rate to a buyer with a GSTIN.</summary>
public class Gstr1B2BLine
{
    public string? BuyerGSTIN { get; set; }
    public string? BuyerName { get; set; }
    public string? InvoiceNo { get; set; }
    public DateTime InvoiceDate { get; set; }
    public string? PlaceOfSupply { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxableValue { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal InvoiceValue { get; set; }
}

/// <summary>Table 5A: an inter-state invoice to an unregistered buyer above the B2C-large threshold.</summary>
public class Gstr1B2CLargeLine
{
    public string? InvoiceNo { get; set; }
    public DateTime InvoiceDate { get; set; }
    public string? BuyerName { get; set; }
    public string? PlaceOfSupply { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxableValue { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal InvoiceValue { get; set; }
}

/// <summary>Table 7: other sales to unregistered buyers, by place of supply and rate.</summary>
public class Gstr1B2CSmallLine
{
    public string? PlaceOfSupply { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxableValue { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public int InvoiceCount { get; set; }
}

/// <summary>Table 9B: a credit note per tax rate (cdnr for a registered buyer, else cdnur).</summary>
public class Gstr1CreditNoteLine
{
    public string? NoteNo { get; set; }
    public DateTime NoteDate { get; set; }
    public string? BuyerName { get; set; }
    public string? OriginalInvoiceNo { get; set; }
    public bool IsRegisteredBuyer { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxableValue { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal NoteValue { get; set; }
}

/// <summary>Table 12: goods grouped by HSN, unit and rate.</summary>
public class Gstr1HsnLine
{
    public string? HSNCode { get; set; }
    public string? Description { get; set; }
    public string? UQC { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
    public decimal TaxableValue { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
}

/// <summary>Table 13: a document series issued in the period.</summary>
public class Gstr1DocumentLine
{
    public string? NatureOfDocument { get; set; }
    public string? SerialFrom { get; set; }
    public string? SerialTo { get; set; }
    public int TotalNumber { get; set; }
    public int Cancelled { get; set; }
    public int NetIssued { get; set; }
}

/// <summary>
/// GSTR-3B for a period: outward supplies (3.1, 3.2), input tax credit (4) and the tax payable
/// per head after setting each off against its own credit.
/// </summary>
public class Gstr3bReport
{
    public decimal OutwardTaxableValue { get; set; }
    public decimal OutwardCGST { get; set; }
    public decimal OutwardSGST { get; set; }
    public decimal OutwardIGST { get; set; }
    public decimal OutwardTotalTax { get; set; }
    public int OutwardInvoiceCount { get; set; }
    public int CreditNoteCount { get; set; }
    public decimal CreditNoteTaxableValue { get; set; }
    public decimal CreditNoteTax { get; set; }
    public decimal InterStateUnregisteredTaxableValue { get; set; }
    public decimal ItcCGST { get; set; }
    public decimal ItcSGST { get; set; }
    public decimal ItcIGST { get; set; }
    public decimal ItcTotal { get; set; }
    public int InwardInvoiceCount { get; set; }
    public decimal NetCGSTPayable { get; set; }
    public decimal NetSGSTPayable { get; set; }
    public decimal NetIGSTPayable { get; set; }
    public decimal NetTaxPayable { get; set; }
    public decimal UnutilisedCGSTCredit { get; set; }
    public decimal UnutilisedSGSTCredit { get; set; }
    public decimal UnutilisedIGSTCredit { get; set; }
}
