/*
 * Defines the AutoMapper conversions between sales request and response objects and the sales,
 * sale line and payment entities. The incoming maps copy the request values but deliberately
 * ignore ids, invoice numbers, totals, tax splits, payment state, audit dates and navigation
 * properties, so those must be filled in after mapping. The outgoing maps flatten the party and
 * store into small objects, falling back to empty strings or zero when either is missing. The
 * summary and aging maps turn one sale into figures for a single invoice. They evaluate the date
 * rules against DateTime.UtcNow at the moment of mapping, so the same sale can fall into different
 * buckets on different days.
 */
using System;
using System.Linq;
using AutoMapper;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.Domain.MappingProfiles
{
    /// <summary>
    /// AutoMapper reads the configuration built in this constructor when the profile is registered.
    /// Each destination member that no source member fills is listed with Ignore. That keeps
    /// configuration validation from reporting it as unmapped, and it also guarantees the mapper
    /// leaves its existing value untouched. On AddSales to Sales this covers every computed or
    /// server-owned field, such as GrandTotal, PaymentStatus, the GST totals and the cancellation
    /// fields, so a client cannot set them through the request. Other members follow AutoMapper's
    /// name matching, for example the SaleDetails to AddSalesDetail map.
    /// </summary>
    public class SalesMappingProfile : Profile
    {
        /// <summary>
        /// In the summary map, LastMonthSales compares both the month and the year of
        /// UtcNow.AddMonths(-1), so in January it matches December of the previous year. In the
        /// aging map, TimeSpan.Days counts whole days only. A sale created 30 days and 20 hours ago
        /// gives 30 and lands in Current0To30Days, while one created 45 days ago lands in
        /// Overdue31To60Days. Exactly one bucket receives RemainingAmount and the rest get 0. When
        /// CreatedDate is null, every bucket is 0 while TotalOutstanding still holds the full
        /// remaining amount. LastPaymentDate is the latest PaymentDate in the payment history, or
        /// null when there are no payments.
        /// </summary>
        public SalesMappingProfile()
        {
            // Map AddSales DTO to Sales entity
            CreateMap<AddSales, Sales>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.InvoiceNo, opt => opt.Ignore())
                .ForMember(dest => dest.ItemTotal, opt => opt.Ignore())
                .ForMember(dest => dest.ItemDiscountTotal, opt => opt.Ignore())
                .ForMember(dest => dest.AdditionalDiscount, opt => opt.MapFrom(src => src.AdditionalDiscount))
                .ForMember(dest => dest.PlaceOfSupply, opt => opt.MapFrom(src => src.PlaceOfSupply))
                .ForMember(dest => dest.TotalTax, opt => opt.Ignore())
                .ForMember(dest => dest.RoundOff, opt => opt.Ignore())
                .ForMember(dest => dest.GrandTotal, opt => opt.Ignore())
                .ForMember(dest => dest.PaidAmount, opt => opt.Ignore())
                .ForMember(dest => dest.ReturnNoteTotal, opt => opt.Ignore())
                .ForMember(dest => dest.AdjustedToBalance, opt => opt.Ignore())
                .ForMember(dest => dest.PaymentStatus, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore())
                .ForMember(dest => dest.SupplyType, opt => opt.Ignore())
                .ForMember(dest => dest.FinancialYear, opt => opt.Ignore())
                .ForMember(dest => dest.TotalCGST, opt => opt.Ignore())
                .ForMember(dest => dest.TotalSGST, opt => opt.Ignore())
                .ForMember(dest => dest.TotalIGST, opt => opt.Ignore())
                .ForMember(dest => dest.TotalCess, opt => opt.Ignore())
                .ForMember(dest => dest.CancelReason, opt => opt.Ignore())
                .ForMember(dest => dest.CancelledBy, opt => opt.Ignore())
                .ForMember(dest => dest.CancelledAt, opt => opt.Ignore())
                .ForMember(dest => dest.ConfirmedAt, opt => opt.Ignore())
                .ForMember(dest => dest.SalesDetails, opt => opt.Ignore())
                .ForMember(dest => dest.PaymentHistory, opt => opt.Ignore())
                .ForMember(dest => dest.PaymentTransactions, opt => opt.Ignore())
                .ForMember(dest => dest.Party, opt => opt.Ignore())
                .ForMember(dest => dest.Store, opt => opt.Ignore());

            // Map Sales entity to GetSales DTO
            CreateMap<Sales, GetSales>()
                .ForMember(dest => dest.PartyId, opt => opt.MapFrom(src => src.PartyId))
                .ForMember(dest => dest.PlaceOfSupply, opt => opt.MapFrom(src => src.PlaceOfSupply))
                .ForMember(dest => dest.PartyGSTIN, opt => opt.MapFrom(src => src.PartyGSTIN))
                .ForMember(dest => dest.Party, opt => opt.MapFrom(src => 
                    new PartyData
                    {
                        Name = src.Party != null ? src.Party.Name : string.Empty,
                        Email = src.Party != null ? src.Party.Email : string.Empty,
                        Mobile = src.Party != null ? src.Party.Mobile : string.Empty,
                        CountryCode = src.Party != null ? src.Party.CountryCode : string.Empty,
                        GSTIN = src.Party != null ? src.Party.GSTIN : string.Empty,
                        Address = src.Party != null ? src.Party.Address : string.Empty,
                        CreditLimit = src.Party != null ? src.Party.CreditLimit : 0,
                        AvailableCreditLimit = src.Party != null ? src.Party.AvailableCreditLimit : 0,
                        Balance = src.Party != null ? src.Party.Balance : 0
                    }))
                .ForMember(dest => dest.Store, opt => opt.MapFrom(src => 
                    new StoreData
                    {
                        Id = src.StoreId.ToString(),
                        StoreName = src.Store != null ? src.Store.StoreName : string.Empty
                    }))
                .ForMember(dest => dest.StoreGSTIN, opt => opt.MapFrom(src => src.Store != null ? src.Store.GSTIN : string.Empty))
                .ForMember(dest => dest.StoreDrugLicenseNo, opt => opt.MapFrom(src => src.Store != null ? src.Store.DrugLicenseNo : string.Empty))
                .ForMember(dest => dest.SupplyType, opt => opt.MapFrom(src => src.SupplyType))
                .ForMember(dest => dest.TotalCGST, opt => opt.MapFrom(src => src.TotalCGST))
                .ForMember(dest => dest.TotalSGST, opt => opt.MapFrom(src => src.TotalSGST))
                .ForMember(dest => dest.TotalIGST, opt => opt.MapFrom(src => src.TotalIGST))
                .ForMember(dest => dest.SalesDetails, opt => opt.MapFrom(src => src.SalesDetails))
                .ForMember(dest => dest.PaymentHistory, opt => opt.MapFrom(src => src.PaymentHistory))
                .ForMember(dest => dest.PaymentTransactions, opt => opt.MapFrom(src => src.PaymentTransactions));

            // Map AddSalesDetail to SaleDetails
            CreateMap<AddSalesDetail, SaleDetails>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.SalesId, opt => opt.Ignore())
                .ForMember(dest => dest.StoreId, opt => opt.Ignore())
                .ForMember(dest => dest.TenantId, opt => opt.Ignore())
                .ForMember(dest => dest.Product, opt => opt.Ignore())
                .ForMember(dest => dest.Batch, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());

            // Map SaleDetails entity to AddSalesDetail
            CreateMap<SaleDetails, AddSalesDetail>();

            // Map AddNewSalesPayment DTO to SalesPaymentHistory entity
            CreateMap<AddNewSalesPayment, SalesPaymentHistory>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.SalesId, opt => opt.MapFrom(src => src.SalesId))
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());

            // Map SalesPaymentHistory entity to SalesPaymentHistoryDTO
            CreateMap<SalesPaymentHistory, SalesPaymentHistoryDTO>();

            // Map PaymentTransaction entity to PaymentTransactionDTO
            CreateMap<PaymentTransaction, PaymentTransactionDTO>();

            // Map Sales entity to SalesSummary DTO
            CreateMap<Sales, DTOs.SalesSummary>()
                .ForMember(dest => dest.TotalSales, opt => opt.MapFrom(src => src.GrandTotal))
                .ForMember(dest => dest.TotalPaid, opt => opt.MapFrom(src => src.PaidAmount))
                .ForMember(dest => dest.TotalOutstanding, opt => opt.MapFrom(src => src.RemainingAmount()))
                .ForMember(dest => dest.TotalInvoices, opt => opt.MapFrom(src => 1))
                .ForMember(dest => dest.PaidInvoices, opt => opt.MapFrom(src => src.PaymentStatus == PaymentStatus.FullyPaid ? 1 : 0))
                .ForMember(dest => dest.PendingInvoices, opt => opt.MapFrom(src => src.PaymentStatus != PaymentStatus.FullyPaid ? 1 : 0))
                .ForMember(dest => dest.AverageInvoiceValue, opt => opt.MapFrom(src => src.GrandTotal))
                .ForMember(dest => dest.TodaySales, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && src.CreatedDate.Value.Date == DateTime.UtcNow.Date 
                        ? src.GrandTotal 
                        : 0))
                .ForMember(dest => dest.ThisMonthSales, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && src.CreatedDate.Value.Month == DateTime.UtcNow.Month && 
                    src.CreatedDate.Value.Year == DateTime.UtcNow.Year 
                        ? src.GrandTotal 
                        : 0))
                .ForMember(dest => dest.LastMonthSales, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && src.CreatedDate.Value.Month == DateTime.UtcNow.AddMonths(-1).Month && 
                    src.CreatedDate.Value.Year == DateTime.UtcNow.AddMonths(-1).Year 
                        ? src.GrandTotal 
                        : 0))
                .ForMember(dest => dest.GrowthPercentage, opt => opt.Ignore());

            // Map Sales entity to SalesAgingAnalysis DTO
            CreateMap<Sales, MELNOVO.RetailManagement.Domain.DTOs.SalesAgingAnalysis>()
                .ForMember(dest => dest.PartyId, opt => opt.MapFrom(src => src.PartyId))
                .ForMember(dest => dest.PartyName, opt => opt.MapFrom(src => src.Party != null ? src.Party.Name : "Unknown"))
                .ForMember(dest => dest.PartyEmail, opt => opt.MapFrom(src => src.Party != null ? src.Party.Email : ""))
                .ForMember(dest => dest.PartyMobile, opt => opt.MapFrom(src => src.Party != null ? src.Party.Mobile : ""))
                .ForMember(dest => dest.TotalOutstanding, opt => opt.MapFrom(src => src.RemainingAmount()))
                .ForMember(dest => dest.Current0To30Days, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && (DateTime.UtcNow - src.CreatedDate.Value).Days <= 30 
                        ? src.RemainingAmount() 
                        : 0))
                .ForMember(dest => dest.Overdue31To60Days, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && 
                    (DateTime.UtcNow - src.CreatedDate.Value).Days > 30 && 
                    (DateTime.UtcNow - src.CreatedDate.Value).Days <= 60 
                        ? src.RemainingAmount() 
                        : 0))
                .ForMember(dest => dest.Overdue61To90Days, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && 
                    (DateTime.UtcNow - src.CreatedDate.Value).Days > 60 && 
                    (DateTime.UtcNow - src.CreatedDate.Value).Days <= 90 
                        ? src.RemainingAmount() 
                        : 0))
                .ForMember(dest => dest.Overdue90PlusDays, opt => opt.MapFrom(src => 
                    src.CreatedDate.HasValue && 
                    (DateTime.UtcNow - src.CreatedDate.Value).Days > 90 
                        ? src.RemainingAmount() 
                        : 0))
                .ForMember(dest => dest.TotalInvoices, opt => opt.MapFrom(src => 1))
                .ForMember(dest => dest.LastPaymentDate, opt => opt.MapFrom(src => 
                    src.PaymentHistory != null && src.PaymentHistory.Any() 
                        ? src.PaymentHistory.Max(p => p.PaymentDate) 
                        : (DateTime?)null))
                .ForMember(dest => dest.LastInvoiceDate, opt => opt.MapFrom(src => src.CreatedDate));
        }
    }
}
