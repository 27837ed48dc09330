/*
 * Pins down the domain's pure rules by example: the business clock's Indian day and month
 * boundaries, unit conversions and entry factors, sale payment status and cancellation, sale DTO
 * totals, batch rate resolution, validation attributes, GSTIN and PAN checks, and the April
 * financial year. Each test feeds fixed numbers and asserts exact results. A changed rounding,
 * offset or ordering rule therefore shows up here as a changed number.
 */
using System.ComponentModel.DataAnnotations;
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.Tests.Domain;

public class DomainRulesTests
{
    [Fact]
    public void BusinessClock_puts_a_late_utc_evening_into_the_next_indian_day_and_month()
    {
        var utc = new DateTime(2026, 1, 31, 20, 0, 0, DateTimeKind.Utc);

        // 20:00 UTC plus the +5:30 Indian offset is 01:30 on 1 February, so the business month is
        // already February. Its start, midnight of 1 February in India, is 18:30 UTC on 31
        // January, and January's start is 18:30 UTC on 31 December.
        Assert.Equal(new DateTime(2026, 2, 1, 1, 30, 0), BusinessClock.NowAt(utc));
        var periods = BusinessClock.PeriodsAt(utc);
        Assert.Equal(new DateTime(2026, 1, 31, 18, 30, 0, DateTimeKind.Utc), periods.MonthStart);
        Assert.Equal(new DateTime(2025, 12, 31, 18, 30, 0, DateTimeKind.Utc), periods.LastMonthStart);
    }

    [Fact]
    public void UnitConversions_suggest_only_the_stored_direction_and_describe_in_larger_units()
    {
        Assert.Equal(1000m, UnitConversions.Suggest(UOMEnum.Gram, UOMEnum.Kilogram));
        // The reverse direction is not derived: asking for kilogram to gram gives null.
        Assert.Null(UnitConversions.Suggest(UOMEnum.Kilogram, UOMEnum.Gram));
        // With 10 tablets to a strip, 645 tablets are 64 strips and 5 tablets, and the minus sign
        // is written once, in front of the larger unit.
        Assert.Equal("-64 Strip 5 Tablet", UnitConversions.Describe(-645, UOMEnum.Tablet, UOMEnum.Strip, 10));
    }

    [Fact]
    public void UnitConversions_refuse_a_purchase_unit_without_a_factor()
    {
        var product = new Products { ProductName = "Paracetamol", UOM = UOMEnum.Tablet, SecondaryUOM = UOMEnum.Strip };

        Assert.Equal((true, 1m, ""), UnitConversions.ResolveEntryFactor(product, UOMEnum.Tablet));
        // The base unit resolves to a factor of 1 with no message. A secondary unit without a
        // conversion factor is refused with a zero factor and a message naming the product; once
        // the factor is 10, the same call succeeds.
        var (ok, factor, error) = UnitConversions.ResolveEntryFactor(product, UOMEnum.Strip);
        Assert.False(ok);
        Assert.Equal(0m, factor);
        Assert.Contains("Paracetamol", error);

        product.SecondaryConversionFactor = 10;
        Assert.Equal((true, 10m, ""), UnitConversions.ResolveEntryFactor(product, UOMEnum.Strip));
    }

    [Fact]
    public void Sales_payment_status_ranks_returns_above_payments_except_on_a_credit_note()
    {
        var sale = new Sales { SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 500, PaidAmount = 500, ReturnNoteTotal = 100 };
        // The sale is fully paid yet has 100 returned, and the return decides the status.
        sale.SetPaymentStatus();
        Assert.Equal(PaymentStatus.PartiallyReturned, sale.PaymentStatus);

        sale.ReturnNoteTotal = 0;
        sale.PaidAmount = 200;
        sale.SetPaymentStatus();
        Assert.Equal(PaymentStatus.PartiallyPaid, sale.PaymentStatus);
        // Remaining is grand total less paid: 500 − 200 = 300.
        Assert.Equal(300m, sale.RemainingAmount());

        // On a credit note the 500 return total does not make it returned; 100 paid plus 400
        // adjusted to balance match the 500 total, which gives fully paid.
        var note = new Sales { SalesType = SalesTypeEnum.CreditNote, GrandTotal = 500, PaidAmount = 100, AdjustedToBalance = 400, ReturnNoteTotal = 500 };
        note.SetPaymentStatus();
        Assert.Equal(PaymentStatus.FullyPaid, note.PaymentStatus);
    }

    [Fact]
    public void Sales_cancel_only_from_confirmed()
    {
        var sale = new Sales { Status = StatusEnum.Draft };
        // Cancelling a draft throws. A confirmed sale cancels, and cancelling the now-cancelled
        // sale again throws as well.
        Assert.Throws<InvalidOperationException>(() => sale.Cancel("typo", Guid.NewGuid()));

        sale.Status = StatusEnum.Confirmed;
        sale.Cancel("typo", Guid.NewGuid());
        Assert.Equal(StatusEnum.Cancelled, sale.Status);
        Assert.Throws<InvalidOperationException>(() => sale.Cancel("again", Guid.NewGuid()));
    }

    [Fact]
    public void Sales_dto_totals_apply_both_discounts_before_tax_then_round()
    {
        var dto = new AddSales
        {
            AdditionalDiscount = 5,
            SalesDetails = [new AddSalesDetail { UnitPrice = 100, Quantity = 2, DiscountPercentage = 10, TaxRate = 12 }],
            PaymentHistory = [new SalesPaymentHistoryDTO { Amount = 50 }],
        };

        // 2 × 100 = 200, less the 10% line discount is 180, less the 5% additional discount is
        // 171, the taxable amount.
        Assert.Equal(171m, dto.TaxableAmount());
        Assert.Equal(20.52m, dto.CalculateTotalTax());
        // 12% of 171 is 20.52, and 171 + 20.52 = 191.52, which the final total rounds to 192. The
        // single 50 payment falls short of that, so the status is partially paid.
        Assert.Equal(192m, dto.FinalTotal());
        Assert.Equal(PaymentStatus.PartiallyPaid, dto.GetPaymentStatus());

        var sale = new Sales();
        // FillCalculatedFields copies the same figures onto the entity: grand total 192 and the 50
        // paid.
        dto.FillCalculatedFields(sale);
        Assert.Equal(192m, sale.GrandTotal);
        Assert.Equal(50m, sale.PaidAmount);
    }

    [Fact]
    public void BatchPricing_refuses_mixed_rates_and_skips_expired_batches()
    {
        var today = new DateTime(2026, 6, 1);
        var expired = new BatchPricing.BatchRate(Guid.NewGuid(), "B0", 10, 8, today.AddDays(-1));
        var first = new BatchPricing.BatchRate(Guid.NewGuid(), "B1", 5, 10, today.AddDays(10));
        var second = new BatchPricing.BatchRate(Guid.NewGuid(), "B2", 5, 12, today.AddDays(20));

        // The batches are passed out of order. The expired B0 is skipped despite its lower rate of
        // 8, and B1, the earliest expiry, is drawn first. Four units fit within B1's five, so the
        // single rate 10 applies.
        var single = BatchPricing.ResolveRate([second, expired, first], 4, today);
        Assert.Equal(10m, single.RatePerBaseUnit);
        Assert.Equal("B1", single.FirstBatch?.BatchNo);

        // Eight units take all five of B1 and three of B2, whose rates 10 and 12 differ, so no
        // single rate is given and a conflict is reported.
        var mixed = BatchPricing.ResolveRate([second, first], 8, today);
        Assert.Null(mixed.RatePerBaseUnit);
        Assert.NotNull(mixed.Conflict);
    }

    [Fact]
    public void Validation_attributes_reject_an_empty_guid_and_a_given_phone_that_is_not_one()
    {
        Assert.False(new NonEmptyGuidAttribute().IsValid(Guid.Empty));
        Assert.True(new NonEmptyGuidAttribute().IsValid(Guid.NewGuid()));

        var phone = new OptionalPhoneAttribute();
        Assert.True(phone.IsValid(null));
        Assert.True(phone.IsValid(""));
        Assert.True(phone.IsValid("+91 98765 43210"));
        Assert.False(phone.IsValid("call me"));

        var payment = new AddNewPayment { Amount = 10 };
        var results = new List<ValidationResult>();
        // Only Amount is set, so PurchaseId stays at its default and validation fails on that
        // member.
        Assert.False(Validator.TryValidateObject(payment, new ValidationContext(payment), results, true));
        Assert.Contains(results, r => r.MemberNames.Contains(nameof(AddNewPayment.PurchaseId)));
    }

    [Fact]
    public void Gstin_rules_check_shape_then_check_character_and_give_state_and_pan()
    {
        // Changing only the last character makes the checksum fail, and a string one character
        // short fails the format check.
        Assert.True(GSTHelper.HasValidGstinChecksum("27AAPFU0939F1ZV"));
        Assert.False(GSTHelper.HasValidGstinChecksum("27AAPFU0939F1ZW"));
        Assert.False(GSTHelper.IsValidGstinFormat("27AAPFU0939F1Z"));
        // The state code read from the GSTIN maps to its state name, and the PAN is the ten
        // characters after the two-digit code.
        Assert.Equal("Maharashtra", GSTHelper.GetStateName(GSTHelper.GetStateCodeFromGSTIN("27AAPFU0939F1ZV")));
        Assert.Equal("AAPFU0939F", GSTHelper.PanFromGstin("27AAPFU0939F1ZV"));
        Assert.True(GSTHelper.IsValidPan("ABCDE1234F"));
        // A two-digit code can be well formed yet not a known state code.
        Assert.False(GSTHelper.IsKnownStateCode("25"));
    }

    [Fact]
    public void Financial_year_turns_on_the_first_of_april()
    {
        // 31 March 2026 still belongs to the year that began on 1 April 2025, and 1 April 2026
        // starts the year labelled 2026-27.
        Assert.Equal(new DateTime(2025, 4, 1), FinancialYear.StartOf(new DateTime(2026, 3, 31)));
        Assert.Equal("2026-27", FinancialYear.LabelOf(new DateTime(2026, 4, 1)));
    }
}
