// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The document number series: a prefix and the next number per store and sequence type.
using System.Collections.Concurrent;

namespace ApiStandIn;

/// <summary>The UI's SequenceTypeEnum, by the same numbers.</summary>
public enum SequenceType
{
    SaleInvoice = 1,
    PurchaseInvoice = 2,
    CreditNote = 3,
    ProformaInvoice = 4,
    PurchaseOrder = 5,
    PurchaseReturn = 6,
    DebitNote = 7,
    Estimate = 8,
    DeliveryChallan = 9,
    SaleOrder = 10,
    PaymentIn = 11,
}

/// <summary>One series; the JSON is the UI's SequenceItemDto.</summary>
public sealed class Sequence
{
    public SequenceType SequenceType { get; init; }
    public string Prefix { get; set; } = "";
    /// <summary>The number the next document gets; a new series starts at 1.</summary>
    public int NextNumber { get; set; } = 1;
    /// <summary>As SequenceItemDto.Preview writes it: "PO" and 46 give "PO-00046".</summary>
    public string Preview => Sequences.Format(Prefix, NextNumber);
}

/// <summary>
/// Every store has one series per <see cref="SequenceType"/> member, made on first use with an
/// empty prefix and next number 1. The sales and purchases areas call <see cref="Take"/> for a
/// new document's number.
/// </summary>
public sealed class Sequences
{
    private readonly ConcurrentDictionary<(Guid Store, SequenceType Type), Sequence> _series = new();

    public static string Format(string prefix, int number) => $"{prefix}-{number:D5}";

    /// <summary>The store's series, one per type, in the enum's order.</summary>
    public IReadOnlyList<Sequence> For(Guid storeId) =>
        Enum.GetValues<SequenceType>().Select(type => Get(storeId, type)).ToList();

    public Sequence Get(Guid storeId, SequenceType type) =>
        _series.GetOrAdd((storeId, type), key => new Sequence { SequenceType = key.Type });

    public void Set(Guid storeId, SequenceType type, string? prefix, int nextNumber)
    {
        var sequence = Get(storeId, type);
        lock (sequence)
        {
            sequence.Prefix = prefix?.Trim() ?? "";
            sequence.NextNumber = nextNumber;
        }
    }

    /// <summary>The number the next document would get, without taking it.</summary>
    public string Preview(Guid storeId, SequenceType type)
    {
        var sequence = Get(storeId, type);
        lock (sequence) return sequence.Preview;
    }

    /// <summary>Takes the next number of the store's series (e.g. "INV-00042") and moves it on by one.</summary>
    public string Take(Guid storeId, SequenceType type)
    {
        var sequence = Get(storeId, type);
        lock (sequence) return Format(sequence.Prefix, sequence.NextNumber++);
    }
}
