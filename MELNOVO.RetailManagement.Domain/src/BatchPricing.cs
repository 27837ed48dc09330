namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Resolves the rate per BASE unit of a medical bill line from the item's batches — the
/// single source of truth for API-enforced landed pricing.
///
/// BUSINESS RULES (FEFO — READ BEFORE EDITING):
///  1. Only batches with stock (Quantity &gt; 0.0005) and an expiry that is NOT already past
///     are sellable — an expired batch is never foldable and never invoiced (the store's
///     pharmacist clears it through the perishable/damaged expenses flow instead).
///  2. Among those, batches are drawn EARLIEST-EXPIRING FIRST (FEFO), deterministic by
///     (ExpiryDate, BatchId) — oldest stock moves first, which is the textbook fit for
///     perishables. Units already allocated to earlier lines of the same bill are taken off
///     the front of that queue before this sale is priced.
///  3. If the batches this sale consumes carry MIXED rates, the bill cannot be priced
///     unambiguously: we REFUSE and name the conflicting rates so the UI can ask for the
///     batch: refuse on mixed rates rather than pick one rate.
///  4. If the sale also needs more than the remaining stock, no rate and no conflict are
///     returned; the batch-deduction step reports the shortfall. A sale that exceeds stock
///     at a single rate is priced at that rate.
///
/// Pure function — no EF, no clock: <paramref name="today"/> is injected (BusinessClock) so
/// the same batches always yield the same expected total regardless of when/where invoked.
/// </summary>
public static class BatchPricing
{
    /// <summary>A saleable batch slice: its rate (per base unit) and the expiry that orders it.</summary>
    public readonly record struct BatchRate(
        Guid Id, string? BatchNo, decimal Quantity, decimal SalePrice, DateTime? ExpiryDate);

    /// <param name="RatePerBaseUnit">
    /// The single per-base-unit rate every batch this sale consumes carries — ready to
    /// record on the bill line and use for the bill-total audit. Null when the sale can't be
    /// priced unambiguously (see <see cref="Conflict"/> and <see cref="FirstBatch"/>).
    /// </param>
    /// <param name="Conflict">
    /// Null when priceable. The rule-3 mixed-rate refusal: a human-readable list of the
    /// conflicting rates (e.g. "B1 @ 10, B2 @ 12") so the caller can craft a message asking
    /// for the batch explicitly.
    /// </param>
    /// <param name="FirstBatch">
    /// The first saleable batch in packing order (FEFO order) — the ONLY source of the
    /// packing charge: the folding cost is per
    /// packing, atomic, and must be applied exactly once even when a batch-split line
    /// shows multiple rows.
    /// </param>
    public sealed record Result(decimal? RatePerBaseUnit, string? Conflict, BatchRate? FirstBatch);

    /// <summary>The saleable batches in FEFO order: expiring first (ties broken by batch id).</summary>
    public static IReadOnlyList<BatchRate> InFefoOrder(IEnumerable<BatchRate> batches, DateTime today) =>
        batches
            .Where(b => b.Quantity > 0.0005m && (!b.ExpiryDate.HasValue || b.ExpiryDate.Value.Date >= today.Date))
            .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue)
            .ThenBy(b => b.Id)
            .ToList();

    /// <param name="batches">ALL batches of the item (across segments) — filtered here.</param>
    /// <param name="baseQuantity">
    /// Base units the sale consumes; used for the rule-3/rule-4 checks (pass 0 when
    /// unknown — e.g. expense/creditor paths where no stock is consumed).
    /// </param>
    /// <param name="today">Business date in BusinessClock.Zone (injected — no system clock here).</param>
    /// <param name="alreadyAllocated">
    /// Base units earlier lines of the same bill already drew from these batches; negative
    /// values count as zero.
    /// </param>
    public static Result ResolveRate(
        IEnumerable<BatchRate> batches, decimal baseQuantity, DateTime today, decimal alreadyAllocated = 0m)
    {
        // FEFO: earliest-expiring batch first.
        var ordered = InFefoOrder(batches, today);

        // Take the units already allocated off the front of the FEFO queue.
        var available = new List<BatchRate>(ordered.Count);
        // Negative allocations are clamped to zero. E.g. batches of 5 and 8 with 7 already
        // allocated drop the first batch and leave 6 of the second.
        var skip = Math.Max(0m, alreadyAllocated);
        foreach (var b in ordered)
        {
            // An equal quantity drops the whole batch, so no zero-quantity slice reaches the
            // consumption walk.
            if (skip >= b.Quantity)
            {
                // The leftover carries into the next batch in FEFO order.
                skip -= b.Quantity;
            }
            else
            {
                // The slice is a copy made with `with`, so the FEFO list itself keeps its full
                // quantities.
                available.Add(b with { Quantity = b.Quantity - skip });
                // Once the allocation is used up, every later batch is added whole, since each
                // already has Quantity > 0.0005.
                skip = 0;
            }
        }

        // This runs before the walk, so the walk below always sees at least one batch.
        if (available.Count == 0)
        {
            // No saleable batch left — every batch is out of stock, already expired or
            // already allocated. Nothing to fold — the caller keeps the existing
            // (demand/catalog/submitted) rate rather than fabricating one.
            return new Result(null, null, null);
        }

        // Walk the FEFO batches this sale would consume.
        var remaining = baseQuantity <= 0 ? 0.0005m : baseQuantity;
        // A zero or negative baseQuantity is treated as 0.0005, so the first FEFO batch is always
        // consumed and supplies the rate.
        var consumed = new List<BatchRate>();
        foreach (var b in available)
        {
            // Stops at the first batch that covers the need, so batches after it cannot cause a
            // mixed-rate refusal.
            if (remaining <= 0) break;
            consumed.Add(b);
            // Math.Min keeps remaining at zero or above. E.g. a need of 12 against batches of 5
            // and 10 leaves 7, then 0.
            remaining -= Math.Min(remaining, b.Quantity);
        }
        // This uses the same 0.0005 tolerance as the stock filter, so a leftover of 0.0005 or less
        // is not a shortfall.
        var shortfall = remaining > 0.0005m;
        // Decimal equality compares values, so 10 and 10.00 count as one rate.
        var consumedRates = consumed.Select(b => b.SalePrice).Distinct().ToList();
        // A single-rate sale skips both the shortfall check and the refusal, even when stock runs
        // short.
        if (consumedRates.Count > 1)
        {
            // Rule 4: more than the remaining stock — leave the shortfall to the
            // batch-deduction step.
            if (shortfall)
            {
                // No rate and no conflict, but FirstBatch is still returned so the packing charge
                // can be applied.
                return new Result(null, null, available[0]);
            }

            // Rule 3: mixed rates — refuse rather than pick one. The offending batches are
            // named by pharmacist (user-visible) batch number — never an internal GUID.
            var conflicts = string.Join(", ", consumed.Select(b =>
                $"{(string.IsNullOrWhiteSpace(b.BatchNo) ? "batch" : b.BatchNo)} @ {b.SalePrice:0.##}"));
            // Every consumed batch is listed, including ones sharing a rate. Rates are rounded to
            // two decimals only for display.
            return new Result(null, conflicts, available[0]);
        }

        // This is always present: the walk consumed at least one batch, so the list has exactly
        // one element here.
        var rate = consumedRates[0];

        // A zero or negative rate is returned as null, so the caller keeps its existing rate;
        // FirstBatch still comes back.
        return new Result(rate > 0 ? rate : null, null, available[0]);
    }
}
