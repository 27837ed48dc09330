using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A new expense, as the expense form sends it. The bill is uploaded on its own once the expense
/// exists; a repeating expense carries its frequency (Daily, Weekly, Monthly or Yearly).
/// </summary>
public class CreateExpense
{
    [Range(typeof(decimal), "0.01", "79228162514264337593543950335", ErrorMessage = "Amount must be more than zero")]
    public decimal Amount { get; set; }

    [Required(ErrorMessage = "Category is required"), MaxLength(100)]
    public string Category { get; set; } = string.Empty;

    public PaymentMode PaymentMode { get; set; }
    public DateTime? ExpenseDate { get; set; }

    [MaxLength(500)]
    public string Notes { get; set; } = string.Empty;

    public string AttachmentPath { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
    public string RecurrenceFrequency { get; set; } = string.Empty;
    public DateTime? RecurrenceEndDate { get; set; }
    public Guid? PartyId { get; set; }
    public Guid? SaleId { get; set; }
}

/// <summary>
/// An edited expense: the form's fields and the id of the expense they replace.
/// </summary>
public class UpdateExpense : CreateExpense
{
    public Guid Id { get; set; }
}

/// <summary>
/// An expense as the list and detail return it. AttachmentPath is empty when it has no bill;
/// TemplateId is set on an entry made from a repeating expense.
/// </summary>
public class GetExpense
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public string Category { get; set; } = string.Empty;
    public PaymentMode PaymentMode { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string AttachmentPath { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
    public string RecurrenceFrequency { get; set; } = string.Empty;
    public DateTime? RecurrenceEndDate { get; set; }
    public Guid? PartyId { get; set; }
    public Guid? SaleId { get; set; }
    public Guid? TemplateId { get; set; }
}

/// <summary>
/// Expense totals: over all time, this month and today, and over the list's current filters.
/// </summary>
public class ExpenseSummary
{
    public decimal AllTimeTotal { get; set; }
    public decimal ThisMonthTotal { get; set; }
    public decimal TodayTotal { get; set; }
    public decimal FilteredTotal { get; set; }
    public int FilteredCount { get; set; }
}
