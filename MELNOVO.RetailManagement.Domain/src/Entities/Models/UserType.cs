namespace Entities.Models
{
    /// <summary>
    /// User role types.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Super Admin user with full system access.
        /// </summary>
        SuperAdmin = 0,

        /// <summary>
        /// Store Admin user with full store access.
        /// </summary>
        StoreAdmin = 1,

        /// <summary>
        /// Staff user with limited store access.
        /// </summary>
        Staff = 2,

        /// <summary>
        /// Standard user with basic access.
        /// </summary>
        User = 3
    }
}
