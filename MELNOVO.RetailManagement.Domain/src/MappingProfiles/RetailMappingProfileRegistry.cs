/*
 * Adds eleven AutoMapper profiles to one mapper configuration, so a single call registers every
 * retail mapping profile listed here.
 */
using AutoMapper;

namespace MELNOVO.RetailManagement.Domain.MappingProfiles;

public static class RetailMappingProfileRegistry
{
    /// <summary>
    /// Call this inside the configuration callback before the mapper configuration is built, and
    /// call it once per configuration so no profile is added twice.
    /// </summary>
    public static void RegisterAll(IMapperConfigurationExpression cfg)
    {
        cfg.AddProfile<PartyMappingProfile>();
        cfg.AddProfile<ProductMappingProfile>();
        cfg.AddProfile<StoreMappingProfile>();
        cfg.AddProfile<SalesMappingProfile>();
        cfg.AddProfile<PurchaseMappingProfile>();
        cfg.AddProfile<CategoryMappingProfile>();
        cfg.AddProfile<StoreSettingsMappingProfile>();
        cfg.AddProfile<ExpenseMappingProfile>();
        cfg.AddProfile<OwnerTransactionMappingProfile>();
        cfg.AddProfile<AccountingMappingProfile>();
        cfg.AddProfile<UIMappingProfile>();
    }
}
