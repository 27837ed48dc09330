/*
 * Defines a category entity, derived from BaseEntityWithStore, whose name and description both
 * default to empty strings rather than null.
 */
using System.ComponentModel.DataAnnotations;
using Entities.Models;

namespace MELNOVO.RetailManagement.Domain
{
    public class Category : BaseEntityWithStore
    {
        public string Name { get; set; } = string.Empty; // Category name
        public string Description { get; set; } = string.Empty; // Category description
        
    }
}
