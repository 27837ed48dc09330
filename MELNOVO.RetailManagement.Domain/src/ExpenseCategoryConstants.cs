namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// The expense categories the expense form offers: those of the store's line of business first,
/// then a short list that always applies. Category is free text, so a new name needs no change
/// elsewhere.
/// </summary>
public static class ExpenseCategoryConstants
{
    public static List<string> GetCommonCategories() =>
    [
        "Rent", "Salary", "Electricity", "Internet & Phone", "Transport", "Repairs & Maintenance",
        "Office Supplies", "Marketing", "Bank Charges", "Taxes & Fees", "Other",
    ];

    /// <summary>The categories of one line of business only; empty for none or one with no list of its own.</summary>
    public static List<string> SpecificTo(IndustryTypeEnum? industry) => industry switch
    {
        IndustryTypeEnum.Pharmacy or IndustryTypeEnum.Healthcare =>
            ["Licence Renewal", "Medical Waste Disposal", "Cold Storage"],
        IndustryTypeEnum.Food => ["Packaging", "Cold Storage", "Gas & Fuel"],
        IndustryTypeEnum.Clothing => ["Tailoring & Alterations", "Packaging"],
        IndustryTypeEnum.ElectronicsFurniture => ["Delivery & Installation", "Warranty Service"],
        IndustryTypeEnum.Hardware or IndustryTypeEnum.Wholesale => ["Loading & Unloading", "Delivery"],
        IndustryTypeEnum.Manufacturing => ["Raw Material Freight", "Machine Maintenance", "Factory Power"],
        IndustryTypeEnum.Automotive => ["Workshop Tools", "Spare Parts Freight"],
        _ => [],
    };

    /// <summary>The list page's filter: every category the form can save for this line of business.</summary>
    public static List<string> ForIndustry(IndustryTypeEnum? industry) =>
        SpecificTo(industry).Concat(GetCommonCategories()).Distinct().ToList();
}
