using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// The four fields an Add‑New entry sheet collects for a new item:
/// the unit it is typed in, the unit it is sold in, how many of the entry unit make one sold unit, and the price.
/// On a medical feed the entry unit starts as Strip.
/// </summary>
public sealed class NewItemDraft
{
    private readonly bool _isPurchase;
    private readonly bool _medical;
    private bool _soldTouched;
    private bool _packTouched;

    private NewItemDraft(bool isPurchase, bool medical)
    {
        _isPurchase = isPurchase;
        _medical = medical;
    }

    public UOMEnum EntryUnit { get; private set; } = UOMEnum.Pieces;
    public UOMEnum? SoldUnit { get; private set; }
    public decimal? PackSize { get; private set; }
    public decimal SellingPrice { get; set; }

    /// <summary>
    /// A sold unit equal to the entry unit counts as no smaller unit.
    /// </summary>
    public bool HasSmallerUnit => SoldUnit is not null && SoldUnit != EntryUnit;
    /// <summary>
    /// When there is a smaller unit, a null or zero pack size blocks the draft.
    /// </summary>
    public bool PackMissing => HasSmallerUnit && PackSize.GetValueOrDefault() <= 0;

    public static bool IsMedical(IndustryTypeEnum? industry) =>
        industry is IndustryTypeEnum.Pharmacy or IndustryTypeEnum.Healthcare;

    public static NewItemDraft Create(IndustryTypeEnum? industry, bool isPurchase)
    {
        var medical = IsMedical(industry);
        // Medical feeds start at Strip; the default sold unit then becomes Tablet only for
        // purchases.
        var draft = new NewItemDraft(isPurchase, medical) { EntryUnit = medical ? UOMEnum.Strip : UOMEnum.Pieces };
        draft.ApplyDefaultSoldUnit();
        draft.RefreshPackSuggestion();
        return draft;
    }

    public void SetEntryUnit(UOMEnum unit)
    {
        EntryUnit = unit;
        // Clearing a sold unit that equals the new entry unit keeps SoldUnit different from
        // EntryUnit.
        if (SoldUnit == unit) SoldUnit = null;
        // The default is reapplied only until the user has chosen a sold unit, including choosing
        // none.
        if (!_soldTouched) ApplyDefaultSoldUnit();
        RefreshPackSuggestion();
    }

    public void SetSoldUnit(UOMEnum? unit)
    {
        _soldTouched = true;
        SoldUnit = unit is null || unit == EntryUnit ? null : unit;
        RefreshPackSuggestion();
    }

    public void SetPackSize(decimal? value)
    {
        _packTouched = true;
        // Zero or negative input is stored as null, so PackMissing stays true.
        PackSize = value is > 0 ? value : null;
    }

    public bool IsBlocked => PackMissing;

    /// <summary>
    /// Sold unit and pack size are sent only with a smaller unit, and the price only for purchases.
    /// </summary>
    public NewItemSetup ToSetup() => new()
    {
        SoldUnit = HasSmallerUnit ? SoldUnit : null,
        PackSize = HasSmallerUnit ? PackSize.GetValueOrDefault() : 0,
        SellingPrice = _isPurchase ? SellingPrice : 0m,
    };

    private void ApplyDefaultSoldUnit() =>
        SoldUnit = _isPurchase && _medical && EntryUnit == UOMEnum.Strip ? UOMEnum.Tablet : null;

    private void RefreshPackSuggestion()
    {
        // A pack size the user typed is never replaced by a suggestion.
        if (_packTouched) return;
        PackSize = HasSmallerUnit ? UnitConversions.Suggest(SoldUnit, EntryUnit) : null;
    }
}
