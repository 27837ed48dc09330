namespace MELNOVO.RetailManagement.Domain.DTOs
{
    /// <summary>
    /// Validity type for add-on features.
    /// </summary>
    public enum AddonValidityEnum
    {
        /// <summary>
        /// Add-on validity is based on days (e.g., 30 days, 60 days).
        /// </summary>
        Day = 0,

        /// <summary>
        /// Add-on validity is based on months (e.g., 3 months, 6 months).
        /// </summary>
        Month = 1,

        /// <summary>
        /// Add-on validity follows the current plan duration.
        /// The validity period matches the duration of the subscription plan.
        /// </summary>
        CurrentPlanDuration = 2,

        /// <summary>
        /// Add-on validity is permanent.
        /// </summary>
        Permanent = 3
    }
}
