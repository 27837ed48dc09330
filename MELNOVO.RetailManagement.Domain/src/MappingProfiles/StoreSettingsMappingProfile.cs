using AutoMapper;

namespace MELNOVO.RetailManagement.Domain.MappingProfiles;

/// <summary>
/// Holds the maps that a caller in this repository uses; none does yet.
/// </summary>
public class StoreSettingsMappingProfile : Profile
{
}
