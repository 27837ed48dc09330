using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>Base DTO with common store properties</summary>
public class BaseStoreDto
{
    /// <summary>
    /// Required also rejects empty and whitespace-only strings, since AllowEmptyStrings is false by
    /// default.
    /// </summary>
    [Required]
    public string StoreName { get; set; }

    [Required]
    public string Address { get; set; }

    /// <summary>
    /// A non-nullable enum always holds a value, so Required cannot fail here; an omitted
    /// IndustryType keeps the enum's zero value.
    /// </summary>
    [Required]
    public IndustryTypeEnum IndustryType { get; set; }

    public bool IsGSTRegistered { get; set; } = false;
    /// <summary>
    /// GSTIN and PAN carry no attributes, so null or any format is accepted whatever
    /// IsGSTRegistered says.
    /// </summary>
    public string GSTIN { get; set; }
    public string PAN { get; set; }

    /// <summary>Drug / Pharmacy licence number.</summary>
    [StringLength(100)]
    public string DrugLicenseNo { get; set; }

    public BankDetails BankDetails { get; set; }

    /// <summary>
    /// Two-character GST state code of the store (e.g. "24").
    /// </summary>
    [StringLength(2, ErrorMessage = "StateCode must be the 2-digit GST state code")]
    public string StateCode { get; set; } = string.Empty;
}

public class CreateStore : BaseStoreDto { }

public class UpdateStore : BaseStoreDto
{
    [NonEmptyGuid]
    public Guid Id { get; set; }
}

/// <summary>Response DTO for store information</summary>
public class GetStore : BaseStoreDto
{
    public virtual Guid Id { get; set; }
    public DateTime? CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}

/// <summary>
/// Tells the client whether the store setup wizard should be shown.
/// </summary>
public class StoreSetupStatus
{
    /// <summary>True if the store owner has already completed or dismissed the setup wizard.</summary>
    public bool SetupSeen { get; set; }

    /// <summary>
    /// True if the setup wizard should be shown for this store.
    /// </summary>
    public bool NeedsSetup { get; set; }

    /// <summary>Whether an opening balance already exists</summary>
    public bool HasOpeningBalance { get; set; }

    /// <summary>Whether the store address is missing</summary>
    public bool MissingAddress { get; set; }

    /// <summary>
    /// Starts as an empty GetStore, so Store is non-null unless a caller sets it to null.
    /// </summary>
    public GetStore Store { get; set; } = new();
}
