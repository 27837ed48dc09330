/*
 * One page of catalog items with the total count, a message and whether loading failed.
 */
using System.Collections.Generic;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

public sealed record CatalogPage(List<CatalogItemDto> Items, int Total, string? Message, bool Failed)
{
    public static CatalogPage Empty(string? message = null) => new(new List<CatalogItemDto>(), 0, message, false);
}
