/*
 * Shapes for listing and updating per-store document number sequences, where each item pairs a
 * sequence type with a prefix and the next number to issue.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs;

public class SequenceItemDto
{
    public SequenceTypeEnum SequenceType { get; set; }
    public string Prefix { get; set; } = string.Empty;
    /// <summary>
    /// Feeds Preview, padded to five digits: prefix "PO" and 46 give "PO-00046". A number above
    /// 99999 prints wider, and an empty prefix still leaves the leading dash.
    /// </summary>
    public int NextNumber { get; set; }
    /// <summary>Preview of what the next number will look like, e.g. "PO-00046"</summary>
    public string Preview => $"{Prefix}-{NextNumber:D5}";
}

public class SequenceListResponse
{
    public Guid StoreId { get; set; }
    public List<SequenceItemDto> Items { get; set; } = new();
}

public class UpdateSequencesRequest
{
    public Guid StoreId { get; set; }
    public List<SequenceItemDto> Items { get; set; } = new();
}
