// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Report downloads as PDF (PdfSharpCore, fonts from the machine): a title, a line under it, then a
// table of the same rows the report's spreadsheet holds, over as many pages as they need.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace ApiStandIn;

public static class Pdf
{
    public const string ContentType = "application/pdf";

    /// <summary>A document of one table under <paramref name="title"/> and <paramref name="subtitle"/>.</summary>
    public static byte[] Table(string title, string subtitle, string[] headers, IEnumerable<IReadOnlyList<object?>> rows)
    {
        var document = new PdfDocument();
        var font = new XFont("Arial", 8);
        var bold = new XFont("Arial", 8, XFontStyle.Bold);
        XGraphics? graphics = null;
        double y = 0, width = 0;

        void NewPage()
        {
            graphics?.Dispose();
            var page = document.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;
            graphics = XGraphics.FromPdfPage(page);
            width = (page.Width.Point - 60) / headers.Length;
            y = 40;
            if (document.PageCount == 1)
            {
                graphics.DrawString(title, new XFont("Arial", 14, XFontStyle.Bold), XBrushes.Black, 30, y);
                graphics.DrawString(subtitle, font, XBrushes.Gray, 30, y += 16);
                y += 20;
            }
            Row(headers, bold);
        }

        void Row(IReadOnlyList<object?> cells, XFont rowFont)
        {
            for (var i = 0; i < cells.Count && i < headers.Length; i++)
                graphics!.DrawString(Text(cells[i]), rowFont, XBrushes.Black,
                    new XRect(30 + i * width, y - 9, width - 4, 12), XStringFormats.TopLeft);
            y += 14;
        }

        NewPage();
        foreach (var row in rows)
        {
            if (y > 560) NewPage();
            Row(row, font);
        }
        graphics?.Dispose();
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }

    private static string Text(object? value) => value switch
    {
        null => "",
        decimal amount => amount.ToString("N2"),
        DateTime date => date.ToString("dd-MM-yyyy"),
        _ => value.ToString() ?? "",
    };
}
