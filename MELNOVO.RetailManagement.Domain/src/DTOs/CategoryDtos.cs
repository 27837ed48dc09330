/*
 * Category shapes: GetCategory is what is read back, while CreateCategory and UpdateCategory share
 * BaseCategoryDto's name and description and differ only by the update's Id.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>A category of the store's items.</summary>
public class GetCategory
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime? CreatedDate { get; set; }
}

/// <summary>The editable fields of a category.</summary>
public class BaseCategoryDto
{
    /// <summary>
    /// Only Name is validated; Description carries no check.
    /// </summary>
    [Required(ErrorMessage = "Category name is required")]
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

public class CreateCategory : BaseCategoryDto
{
}

public class UpdateCategory : BaseCategoryDto
{
    /// <summary>
    /// Identifies which category the update replaces.
    /// </summary>
    public Guid Id { get; set; }
}
