using AutoMapper;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.Domain.MappingProfiles;

/// <summary>
/// The edit forms of the chart of accounts and of journal entries start from the detail read.
/// </summary>
public class AccountingMappingProfile : Profile
{
    public AccountingMappingProfile()
    {
        CreateMap<GetAccount, UpdateAccount>();
        CreateMap<GetJournalEntry, UpdateJournalEntry>();
    }
}
