/*
 * Enums for permission checks and shared business values. Most feature enums list View, Add, Edit
 * and Delete; JournalEntryFeature adds Approve and StoreSettingsFeature has only View and Edit.
 * Enums without explicit numbers count up from 0 in declaration order, so inserting or reordering
 * members changes the value of every member after the change.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum PartyFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum AccountFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    /// <summary>
    /// Approve is 4 and comes after Delete, so the first four values match the other feature enums.
    /// </summary>
    public enum JournalEntryFeature
    {
        View,
        Add,
        Edit,
        Delete,
        Approve
    }
    public enum GSTTaxType
    {
        None,
        IntraState,
        InterState
    }

    /// <summary>
    /// Each value equals its rate: (int)GSTEnum.GST_18 is 18, and None is 0.
    /// </summary>
    public enum GSTEnum
    {
        None = 0,
        GST_5 = 5,
        GST_12 = 12,
        GST_18 = 18,
        GST_28 = 28
    }

    /// <summary>
    /// Numbers are not grouped by kind; Millimeter is 30, after the area units. A new unit takes
    /// the next number, 36.
    /// </summary>
    public enum UOMEnum
    {
        None = 0,
        Pieces = 1,
        Kilogram = 2,
        Gram = 3,
        Dozen = 4,
        Liter = 5,
        Milliliter = 6,
        Meter = 7,
        Centimeter = 8,
        Foot = 9,
        Inches = 10,
        Other = 11,
        Hours = 12,
        Days = 13,
        Box = 14,  
        Strip = 15,
        Tablet = 16,
        Packet = 17,
        Bag = 18,
        Bottle = 19,
        Bundle = 20,
        Pair = 21,
        Set = 22,
        Roll = 23,
        Can = 24,
        Carton = 25,
        Quintal = 26,
        Ton = 27,
        SquareFeet = 28,
        SquareMeter = 29,
        Millimeter = 30,
        Visit = 31,
        Job = 32,
        Pallet = 33,
        Tray = 34,
        Drum = 35
    }
    /// <summary>
    /// Product is 0, so an unset item type reads as Product.
    /// </summary>
    public enum ItemTypeEnum
    {
        Product,
        Service
    }

    public enum PaymentMode
    {
        Cash,
        Online
    }

    /// <summary>
    /// Unpaid is 0, so a status that has never been set reads as Unpaid.
    /// </summary>
    public enum PaymentStatus
    {
        Unpaid,
        PartiallyPaid,
        FullyPaid,
        OverPaid,
        FullyReturned,
        PartiallyReturned
    }

    /// <summary>
    /// Pending is 0, so a new transaction status starts as Pending unless it is assigned.
    /// </summary>
    public enum PaymentTransactionStatus
    {
        Pending,
        Processing,
        Completed,
        Failed,
        Refunded,
        PartiallyRefunded,
        Cancelled
    }

    public enum PaymentType
    {
        IN,   // Payment Received
        OUT   // Payment Made
    }
    /// <summary>
    /// Has only View and Edit, with no Add or Delete.
    /// </summary>
    public enum StoreSettingsFeature
    {
        View,
        Edit
    }
    public enum SalesFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum InvoiceFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum PaymentFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum PurchaseFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum ProductsFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum CategoryFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum ExpenseFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum StaffFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum UserFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum RoleFeature
    {
        View,
        Add,
        Edit,
        Delete
    }
    public enum StoreFeature
    {
        View,
        Add,
        Edit,
        Delete
    }

    /// <summary>
    /// Explicit values 0 to 12 keep each action's number fixed even if the members are reordered.
    /// </summary>
    public enum AuthFeature
    {
        Login = 0,
        SendOtp = 1,
        OtpBasedLogin = 2,
        ForgotPassword = 3,
        SetPassword = 4,
        ResetPassword = 5,
        ConfirmEmail = 6,
        Me = 7,
        GetCurrentUserProfile = 8,
        UpdateCurrentUserProfile = 9,
        RefreshToken = 10,
        OnboardStore = 11,
        VerifyOnboardingOtp = 12
    }
}
