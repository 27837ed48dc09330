/*
 * Carries a request to send one invoice over a named channel to one recipient, with
 * data-annotation checks on the channel, recipient and message length; the remaining fields are
 * optional extras that pass through unvalidated.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The channel pattern is case-sensitive and anchored, so "sms" or "Email " fails validation, and
/// the empty-string defaults of Channel and Recipient fail their Required checks.
/// </summary>
public class SendInvoiceRequest
{
    /// <summary>"Email", "SMS", or "WhatsApp"</summary>
    [Required(ErrorMessage = "Channel is required")]
    [RegularExpression("^(Email|SMS|WhatsApp)$", ErrorMessage = "Channel must be Email, SMS, or WhatsApp")]
    public string Channel { get; set; } = string.Empty;

    /// <summary>Email address, mobile number (with country code for SMS/WhatsApp)</summary>
    [Required(ErrorMessage = "Recipient is required")]
    public string Recipient { get; set; } = string.Empty;

    /// <summary>Optional custom message to include</summary>
    [MaxLength(500, ErrorMessage = "Message cannot exceed 500 characters")]
    public string? Message { get; set; }

    /// <summary>
    /// None of these optional fields carries a validation attribute, so null or any string is
    /// accepted here.
    /// </summary>
    public Guid? TemplateId { get; set; }
    public string? TemplateName { get; set; }
    public string? Color { get; set; }
    public string? PrintType { get; set; }
    /// <summary>
    /// Expected to hold a PDF encoded as base64 text; no length limit is set on it here.
    /// </summary>
    public string? PdfBase64 { get; set; }
}
