/*
 * ColumnsFor gives the line width: 48 characters for 80 mm paper and 32 for any other width. Build
 * writes the document top to bottom through three local helpers, Centre, Left and Pair, that all
 * wrap text to that width. Dashed rules separate the header, bill-to, items and totals, and the
 * footer when there is one. Wrap breaks at the last space within the limit, or cuts a word longer
 * than the line.
 */
using System.Text;

namespace MELNOVO.RetailManagement.UI.Shared.Printing;

/// <summary>
/// Characters per line of a thermal roll in its normal font.
/// </summary>
public static class ReceiptTextFormatter
{
    public static int ColumnsFor(PaperWidth width) => width == PaperWidth.Mm80 ? 48 : 32;
}

/// <summary>
/// Lays a <see cref="ReceiptDocument"/> out as the plain text lines a thermal printer prints:
/// centred header, wrapped item names, amounts right-aligned to the paper width.
/// </summary>
public static class ReceiptTextPreview
{
    public static string Build(ReceiptDocument document, PaperWidth width)
    {
        var columns = ReceiptTextFormatter.ColumnsFor(width);
        var text = new StringBuilder();
        void Centre(string? line)
        {
            if (string.IsNullOrWhiteSpace(line)) return;
            foreach (var part in Wrap(line, columns))
                text.AppendLine(part.PadLeft((columns + part.Length) / 2));
        }
        void Left(string? line)
        {
            if (string.IsNullOrWhiteSpace(line)) return;
            foreach (var part in Wrap(line, columns)) text.AppendLine(part);
        }
        void Pair(string left, string right)
        {
            // The right text keeps its width plus one space, and the left text wraps in what
            // remains, at least 1: with 32 columns and "120.00", the left wraps at 25 and its last
            // line is padded to 26.
            var room = Math.Max(1, columns - right.Length - 1);
            var lines = Wrap(left, room);
            for (var i = 0; i < lines.Count - 1; i++) text.AppendLine(lines[i]);
            text.AppendLine(lines[^1].PadRight(columns - right.Length) + right);
        }
        var rule = new string('-', columns);

        Centre(document.ShopName);
        // Checked for null before the prefix is added, so a missing GSTIN prints no line rather
        // than a bare "GSTIN: ".
        Centre(document.ShopGstin is null ? null : "GSTIN: " + document.ShopGstin);
        Centre(document.ShopDrugLicense is null ? null : "DL: " + document.ShopDrugLicense);
        Centre(document.Title);
        text.AppendLine(rule);
        Left(document.InvoiceNo is null ? null : "No: " + document.InvoiceNo);
        Left(document.InvoiceDate is null ? null : "Date: " + document.InvoiceDate);
        Left(document.BillToName is null ? null : "To: " + document.BillToName);
        Left(document.BillToAddress);
        Left(document.BillToGstin is null ? null : "GSTIN: " + document.BillToGstin);
        Left(document.BillToMobile);
        text.AppendLine(rule);
        foreach (var item in document.Items)
        {
            Left(item.Name);
            Left(item.Meta);
            Pair("  " + item.QtyPrice, item.Amount);
        }
        text.AppendLine(rule);
        foreach (var total in document.Totals) Pair(total.Label, total.Amount);
        // This rule appears only when a footer or QR line follows it.
        if (document.FooterText is not null || document.QrPayload is not null) text.AppendLine(rule);
        Centre(document.FooterText);
        // Plain text cannot show a QR code, so a "[QR]" marker takes its place.
        Centre(document.QrPayload is null ? null : "[QR]");
        return text.ToString();
    }

    private static List<string> Wrap(string line, int columns)
    {
        var parts = new List<string>();
        var rest = line.Trim();
        while (rest.Length > columns)
        {
            // The search runs backwards from index columns, so a space just after a full-width
            // word counts: "abcd efg" at 4 cuts at 4, giving "abcd" and "efg".
            var cut = rest.LastIndexOf(' ', columns);
            // With no usable space the line is cut at exactly columns characters.
            if (cut <= 0) cut = columns;
            parts.Add(rest[..cut].TrimEnd());
            rest = rest[cut..].TrimStart();
        }
        // The remainder is always added, so empty input yields one empty string; Pair relies on
        // lines[^1] existing.
        parts.Add(rest);
        return parts;
    }
}
