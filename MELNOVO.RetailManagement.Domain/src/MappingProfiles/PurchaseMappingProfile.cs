/*
 * AutoMapper profile that converts purchase input DTOs into Purchase, PurchaseDetails and
 * PurchasePaymentHistory entities, and converts those entities back into read, summary and aging
 * DTOs. On the entity side it ignores identifiers, totals, tax breakdowns, status, audit dates and
 * navigation properties, so those must be set elsewhere after mapping; members without an explicit
 * rule are matched by name. Incoming dates go through NormalizeDateTimeToUtc so stored values
 * carry DateTimeKind.Utc. Each Purchase maps to a one-bill PurchaseSummary: TotalBills is 1,
 * PaidBills is 1 only when the status is FullyPaid, and the today, this-month and last-month
 * fields get GrandTotal only when CreatedDate falls in that UTC period. Summary and aging values
 * depend on DateTime.UtcNow at the moment of mapping, so mapping the same entity later can give
 * different results.
 */
using AutoMapper;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.Domain.MappingProfiles;

/// <summary>
/// AutoMapper profile for mapping between Purchase entities and DTOs
/// </summary>
public class PurchaseMappingProfile : Profile
{
    /// <summary>
    /// Returns a DateTime marked as UTC. A UTC value comes back unchanged, and a Local value is
    /// converted. Any other kind, which is Unspecified, is only relabelled as UTC without moving
    /// the clock time. For example, 10:00 Unspecified stays 10:00 marked Utc, while 10:00 Local on
    /// a UTC+05:30 machine becomes 04:30 Utc.
    /// </summary>
    private static DateTime NormalizeDateTimeToUtc(DateTime value)
    {
        // The discard arm catches DateTimeKind.Unspecified, which is the only kind left after Utc
        // and Local.
        return value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Nullable counterpart of the method above, used when the argument's static type is DateTime?.
    /// A null value passes through as null, and non-null values follow the same three rules.
    /// </summary>
    private static DateTime? NormalizeDateTimeToUtc(DateTime? value)
    {
        // value?.Kind evaluates to null when value is null, which selects the first arm. The
        // (DateTime?) cast gives every arm a common nullable result type, so the DateTime results
        // of the last two arms convert to it.
        return value?.Kind switch
        {
            null => (DateTime?)null,
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.Value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Registers every map for this profile. The Ignore calls leave those destination members
    /// untouched. A newly created entity therefore keeps default values there, and an existing
    /// entity being mapped onto keeps its current values.
    /// </summary>
    public PurchaseMappingProfile()
    {
        // Purchase Master Mappings
        CreateMap<AddPurchase, Purchase>()
            .ForMember(dest => dest.Id, opt => opt.Ignore())
            .ForMember(dest => dest.InvoiceNo, opt => opt.Ignore())
            .ForMember(dest => dest.ItemTotal, opt => opt.Ignore())
            .ForMember(dest => dest.ItemDiscountTotal, opt => opt.Ignore())
            .ForMember(dest => dest.AdditionalDiscount, opt => opt.MapFrom(src => src.AdditionalDiscount))
            .ForMember(dest => dest.InvoiceDate, opt => opt.MapFrom(src => NormalizeDateTimeToUtc(src.InvoiceDate)))
            .ForMember(dest => dest.PlaceOfSupply, opt => opt.MapFrom(src => src.PlaceOfSupply))
            .ForMember(dest => dest.TotalTax, opt => opt.Ignore())
            .ForMember(dest => dest.RoundOff, opt => opt.Ignore())
            .ForMember(dest => dest.GrandTotal, opt => opt.Ignore())
            .ForMember(dest => dest.PaidAmount, opt => opt.Ignore())
            .ForMember(dest => dest.PaymentStatus, opt => opt.Ignore())
            .ForMember(dest => dest.SupplyType, opt => opt.Ignore())
            .ForMember(dest => dest.FinancialYear, opt => opt.Ignore())
            .ForMember(dest => dest.TotalCGST, opt => opt.Ignore())
            .ForMember(dest => dest.TotalSGST, opt => opt.Ignore())
            .ForMember(dest => dest.TotalIGST, opt => opt.Ignore())
            .ForMember(dest => dest.TotalCess, opt => opt.Ignore())
            .ForMember(dest => dest.AdjustedToBalance, opt => opt.Ignore())
            .ForMember(dest => dest.CancelReason, opt => opt.Ignore())
            .ForMember(dest => dest.CancelledBy, opt => opt.Ignore())
            .ForMember(dest => dest.CancelledAt, opt => opt.Ignore())
            .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
            .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore())
            .ForMember(dest => dest.PurchaseDetails, opt => opt.Ignore())
            .ForMember(dest => dest.PaymentHistory, opt => opt.Ignore())
            .ForMember(dest => dest.Party, opt => opt.Ignore())
            .ForMember(dest => dest.Store, opt => opt.Ignore());

        // Flattens a Purchase into the read DTO. StoreGSTIN and StoreDrugLicenseNo fall back to
        // empty strings when Store was not loaded. Party is always a new PartyData object, never
        // null; when the Party navigation is missing, its text fields are empty strings and
        // CreditLimit, AvailableCreditLimit and Balance are 0. Store.Id comes from the StoreId
        // foreign key, so it is filled even when the Store navigation is null, while StoreName is
        // empty in that case.
        CreateMap<Purchase, GetPurchase>()
            .ForMember(dest => dest.PartyId, opt => opt.MapFrom(src => src.PartyId))
            .ForMember(dest => dest.PlaceOfSupply, opt => opt.MapFrom(src => src.PlaceOfSupply))
            .ForMember(dest => dest.PartyGSTIN, opt => opt.MapFrom(src => src.PartyGSTIN))
            .ForMember(dest => dest.StoreGSTIN, opt => opt.MapFrom(src => src.Store != null ? src.Store.GSTIN : string.Empty))
            .ForMember(dest => dest.StoreDrugLicenseNo, opt => opt.MapFrom(src => src.Store != null ? src.Store.DrugLicenseNo : string.Empty))
            .ForMember(dest => dest.SupplyType, opt => opt.MapFrom(src => src.SupplyType))
            .ForMember(dest => dest.FinancialYear, opt => opt.MapFrom(src => src.FinancialYear))
            .ForMember(dest => dest.TotalCGST, opt => opt.MapFrom(src => src.TotalCGST))
            .ForMember(dest => dest.TotalSGST, opt => opt.MapFrom(src => src.TotalSGST))
            .ForMember(dest => dest.TotalIGST, opt => opt.MapFrom(src => src.TotalIGST))
            .ForMember(dest => dest.TotalCess, opt => opt.MapFrom(src => src.TotalCess))
            .ForMember(dest => dest.AdjustedToBalance, opt => opt.MapFrom(src => src.AdjustedToBalance))
            .ForMember(dest => dest.CancelReason, opt => opt.MapFrom(src => src.CancelReason))
            .ForMember(dest => dest.Party, opt => opt.MapFrom(src => new PartyData
            {
                Name = src.Party != null ? src.Party.Name : string.Empty,
                Email = src.Party != null ? src.Party.Email : string.Empty,
                CountryCode = src.Party != null ? src.Party.CountryCode : string.Empty,
                Mobile = src.Party != null ? src.Party.Mobile : string.Empty,
                GSTIN = src.Party != null ? src.Party.GSTIN : string.Empty,
                Address = src.Party != null ? src.Party.Address : string.Empty,
                CreditLimit = src.Party != null ? src.Party.CreditLimit : 0,
                AvailableCreditLimit = src.Party != null ? src.Party.AvailableCreditLimit : 0,
                Balance = src.Party != null ? src.Party.Balance : 0
            }))
            .ForMember(dest => dest.Store, opt => opt.MapFrom(src => new StoreData
            {
                Id = src.StoreId.ToString(),
                StoreName = src.Store != null ? src.Store.StoreName : string.Empty
            }));

        // Purchase Detail Mappings
        CreateMap<AddPurchaseDetail, PurchaseDetails>()
            .ForMember(dest => dest.Id, opt => opt.Ignore())
            .ForMember(dest => dest.PurchaseId, opt => opt.Ignore())
            .ForMember(dest => dest.StoreId, opt => opt.Ignore())
            .ForMember(dest => dest.TenantId, opt => opt.Ignore())
            .ForMember(dest => dest.Product, opt => opt.Ignore())
            .ForMember(dest => dest.TaxableAmount, opt => opt.Ignore())
            .ForMember(dest => dest.AdditionalDiscountShare, opt => opt.Ignore())
            .ForMember(dest => dest.CGSTRate, opt => opt.Ignore())
            .ForMember(dest => dest.SGSTRate, opt => opt.Ignore())
            .ForMember(dest => dest.IGSTRate, opt => opt.Ignore())
            .ForMember(dest => dest.CGSTAmount, opt => opt.Ignore())
            .ForMember(dest => dest.SGSTAmount, opt => opt.Ignore())
            .ForMember(dest => dest.IGSTAmount, opt => opt.Ignore())
            .ForMember(dest => dest.CessAmount, opt => opt.Ignore())
            .ForMember(dest => dest.TaxAmount, opt => opt.Ignore())
            .ForMember(dest => dest.LineTotal, opt => opt.Ignore())
            .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
            .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());

        // Detail lines are mapped purely by matching member names, with no custom rules.
        CreateMap<PurchaseDetails, GetPurchaseDetail>();

        // Payment Mappings
        CreateMap<AddNewPayment, PurchasePaymentHistory>()
            .ForMember(dest => dest.Id, opt => opt.Ignore())
            .ForMember(dest => dest.PurchaseId, opt => opt.MapFrom(src => src.PurchaseId))
            .ForMember(dest => dest.PaymentDate, opt => opt.MapFrom(src => NormalizeDateTimeToUtc(src.PaymentDate)))
            .ForMember(dest => dest.BalanceUsed, opt => opt.Ignore())
            .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
            .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());

        // Payment history entries are copied to the DTO by matching member names only.
        CreateMap<PurchasePaymentHistory, PurchasePaymentHistoryDTO>();

        // Reverse payment map. Id and PurchaseId are ignored, so mapping a DTO onto an existing
        // entity keeps that entity's identity and parent purchase. PaymentDate is normalized to
        // UTC the same way as on creation. BalanceUsed and the audit dates are also left
        // unchanged.
        CreateMap<PurchasePaymentHistoryDTO, PurchasePaymentHistory>()
            .ForMember(dest => dest.Id, opt => opt.Ignore())
            .ForMember(dest => dest.PurchaseId, opt => opt.Ignore())
            .ForMember(dest => dest.PaymentDate, opt => opt.MapFrom(src => NormalizeDateTimeToUtc(src.PaymentDate)))
            .ForMember(dest => dest.BalanceUsed, opt => opt.Ignore())
            .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
            .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());

        // Summary DTO Mappings
        CreateMap<Purchase, PurchaseSummary>()
            .ForMember(dest => dest.TotalPurchases, opt => opt.MapFrom(src => src.GrandTotal))
            .ForMember(dest => dest.TotalPaid, opt => opt.MapFrom(src => src.PaidAmount))
            .ForMember(dest => dest.TotalOutstanding, opt => opt.MapFrom(src => src.RemainingAmount()))
            .ForMember(dest => dest.TotalBills, opt => opt.MapFrom(src => 1))
            .ForMember(dest => dest.PaidBills, opt => opt.MapFrom(src => src.PaymentStatus == PaymentStatus.FullyPaid ? 1 : 0))
            .ForMember(dest => dest.PendingBills, opt => opt.MapFrom(src => src.PaymentStatus != PaymentStatus.FullyPaid ? 1 : 0))
            .ForMember(dest => dest.AverageBillValue, opt => opt.MapFrom(src => src.GrandTotal))
            .ForMember(dest => dest.TodayPurchases, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && src.CreatedDate.Value.Date == DateTime.UtcNow.Date
                    ? src.GrandTotal : 0))
            .ForMember(dest => dest.ThisMonthPurchases, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && src.CreatedDate.Value.Month == DateTime.UtcNow.Month &&
                src.CreatedDate.Value.Year == DateTime.UtcNow.Year
                    ? src.GrandTotal : 0))
            .ForMember(dest => dest.LastMonthPurchases, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && src.CreatedDate.Value.Month == DateTime.UtcNow.AddMonths(-1).Month &&
                src.CreatedDate.Value.Year == DateTime.UtcNow.AddMonths(-1).Year
                    ? src.GrandTotal : 0))
            .ForMember(dest => dest.GrowthPercentage, opt => opt.Ignore());

        // Builds a one-bill aging row from the age of the purchase, measured as DateTime.UtcNow
        // minus CreatedDate in fractional days. When CreatedDate is set, exactly one bucket
        // receives RemainingAmount() and the others get 0. For example, an age of 45.5 days passes
        // "> 30" and "<= 60", so the amount lands in Overdue31To60Days, while exactly 30.0 days
        // counts as current. When CreatedDate is null, every bucket is 0 but TotalOutstanding
        // still holds the remaining amount. PartyName falls back to "Unknown" when Party was not
        // loaded. LastPaymentDate is the latest PaymentDate among loaded payments, or null when
        // there are none.
        CreateMap<Purchase, PurchaseAgingAnalysis>()
            .ForMember(dest => dest.PartyId, opt => opt.MapFrom(src => src.PartyId))
            .ForMember(dest => dest.PartyName, opt => opt.MapFrom(src => src.Party != null ? src.Party.Name : "Unknown"))
            .ForMember(dest => dest.PartyEmail, opt => opt.MapFrom(src => src.Party != null ? src.Party.Email : ""))
            .ForMember(dest => dest.PartyMobile, opt => opt.MapFrom(src => src.Party != null ? src.Party.Mobile : ""))
            .ForMember(dest => dest.TotalOutstanding, opt => opt.MapFrom(src => src.RemainingAmount()))
            .ForMember(dest => dest.Current0To30Days, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && (DateTime.UtcNow - src.CreatedDate.Value).TotalDays <= 30
                    ? src.RemainingAmount() : 0))
            .ForMember(dest => dest.Overdue31To60Days, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && (DateTime.UtcNow - src.CreatedDate.Value).TotalDays > 30 &&
                (DateTime.UtcNow - src.CreatedDate.Value).TotalDays <= 60
                    ? src.RemainingAmount() : 0))
            .ForMember(dest => dest.Overdue61To90Days, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && (DateTime.UtcNow - src.CreatedDate.Value).TotalDays > 60 &&
                (DateTime.UtcNow - src.CreatedDate.Value).TotalDays <= 90
                    ? src.RemainingAmount() : 0))
            .ForMember(dest => dest.Overdue90PlusDays, opt => opt.MapFrom(src =>
                src.CreatedDate.HasValue && (DateTime.UtcNow - src.CreatedDate.Value).TotalDays > 90
                    ? src.RemainingAmount() : 0))
            .ForMember(dest => dest.TotalBills, opt => opt.MapFrom(src => 1))
            .ForMember(dest => dest.LastPaymentDate, opt => opt.MapFrom(src =>
                src.PaymentHistory != null && src.PaymentHistory.Any()
                    ? src.PaymentHistory.Max(p => p.PaymentDate)
                    : (DateTime?)null))
            .ForMember(dest => dest.LastBillDate, opt => opt.MapFrom(src => src.CreatedDate));
    }
}
