namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The outcome of a spreadsheet import: how many rows were stored and why the others were not.
/// </summary>
public class BulkImportResult
{
    public int TotalRows { get; set; }
    public int SuccessCount { get; set; }
    public int FailureCount { get; set; }
    public List<BulkImportError> Errors { get; set; } = [];
}

/// <summary>One refused field of one spreadsheet row (row numbers as the sheet shows them).</summary>
public class BulkImportError
{
    public int RowNumber { get; set; }
    public string? Field { get; set; }
    public string? Message { get; set; }
}
