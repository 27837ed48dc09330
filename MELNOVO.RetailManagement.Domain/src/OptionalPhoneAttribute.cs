using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A phone number that may be left blank; when given, it must be a phone number.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class OptionalPhoneAttribute : ValidationAttribute
{
    private static readonly PhoneAttribute Phone = new();

    public OptionalPhoneAttribute() : base("The {0} field is not a valid phone number.") { }

    public override bool IsValid(object? value) =>
        value is null || value is string text && (string.IsNullOrWhiteSpace(text) || Phone.IsValid(text));
}
