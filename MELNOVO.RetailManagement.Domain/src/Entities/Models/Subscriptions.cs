namespace Entities.Models
{
    /// <summary>
    /// Defines the available subscription plans.
    /// This enum is used across the application to ensure consistent subscription type handling.
    /// </summary>
    public enum Subscriptions
    {
        /// <summary>
        /// Numbers are explicit; changing one changes what any stored or sent value means.
        /// </summary>
        Trial = 0,
        Basic = 1,
        Premium = 2,
        Enterprise = 3,
    }
}
