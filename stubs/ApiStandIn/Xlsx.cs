// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Spreadsheets for the bulk imports (ClosedXML): a template with a header row, and the rows of an
// uploaded workbook read by those headers.
using ClosedXML.Excel;

namespace ApiStandIn;

/// <summary>One filled row of a sheet: its number as the sheet shows it and its cells by header.</summary>
public sealed record XlsxRow(int Number, IReadOnlyDictionary<string, string> Cells)
{
    /// <summary>The trimmed text under <paramref name="header"/>, empty when there is none.</summary>
    public string this[string header] => Cells.GetValueOrDefault(header) ?? "";
}

public static class Xlsx
{
    public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>A workbook of one sheet whose first row holds the headers.</summary>
    public static byte[] Template(string sheetName, params string[] headers) => Table(sheetName, headers, []);

    /// <summary>
    /// A workbook of one sheet: the headers in its first row, then one row per item; the cells under
    /// the <paramref name="yellow"/> headers are filled yellow (cells the reader is to fill in).
    /// </summary>
    public static byte[] Table(string sheetName, string[] headers, IEnumerable<IReadOnlyList<object?>> rows,
        params string[] yellow)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet(sheetName);
        for (var i = 0; i < headers.Length; i++)
            sheet.Cell(1, i + 1).Value = headers[i];
        var number = 1;
        foreach (var row in rows)
        {
            number++;
            for (var i = 0; i < row.Count; i++)
            {
                sheet.Cell(number, i + 1).Value = XLCellValue.FromObject(row[i]);
                if (yellow.Contains(headers[i])) sheet.Cell(number, i + 1).Style.Fill.BackgroundColor = XLColor.Yellow;
            }
        }
        sheet.Row(1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// The rows under the first sheet's header row, blank rows left out; headers match without
    /// regard to case. Throws when the stream is not an .xlsx workbook.
    /// </summary>
    public static List<XlsxRow> ReadRows(Stream stream)
    {
        using var workbook = new XLWorkbook(stream);
        var sheet = workbook.Worksheets.First();
        var used = sheet.RangeUsed();
        if (used is null) return [];

        var headerRow = used.FirstRow().RowNumber();
        var columns = used.FirstRow().Cells()
            .Select(cell => (Column: cell.Address.ColumnNumber, Header: cell.GetString().Trim()))
            .Where(column => column.Header.Length > 0)
            .ToList();

        var rows = new List<XlsxRow>();
        for (var number = headerRow + 1; number <= used.LastRow().RowNumber(); number++)
        {
            var cells = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (column, header) in columns)
                cells[header] = sheet.Cell(number, column).GetFormattedString().Trim();
            if (cells.Values.Any(value => value.Length > 0))
                rows.Add(new XlsxRow(number, cells));
        }
        return rows;
    }
}
