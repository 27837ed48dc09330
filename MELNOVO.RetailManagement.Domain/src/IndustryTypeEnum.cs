/*
 * Industry categories numbered from 1, so a default of 0 matches no member.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum IndustryTypeEnum
    {
        Retail = 1,
        Wholesale = 2,
        Manufacturing = 3,
        Automotive = 4,
        Education = 5,
        Marketing = 6,
        Service = 7,
        Hardware = 8,
        Healthcare = 9,
        Food = 10,
        Agriculture = 11,
        /// <summary>
        /// Other is not the last member; the values after it run from 13 to 15.
        /// </summary>
        Other = 12,
        Pharmacy = 13,
        Clothing = 14,
        ElectronicsFurniture = 15
    }
}
