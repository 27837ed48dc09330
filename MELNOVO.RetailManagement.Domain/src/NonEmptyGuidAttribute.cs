using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Rejects Guid.Empty, which a non-nullable Guid holds when the caller sent none.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class NonEmptyGuidAttribute : ValidationAttribute
{
    public NonEmptyGuidAttribute() : base("The {0} field must not be empty.") { }

    public override bool IsValid(object? value) => value is Guid id && id != Guid.Empty;
}
