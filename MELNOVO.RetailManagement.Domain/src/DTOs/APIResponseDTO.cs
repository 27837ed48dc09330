namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The envelope of the authentication answers; Data holds the token.
/// </summary>
public class APIResponseDTO<T>
{
    public bool IsSuccess { get; set; }
    public string? Message { get; set; }
    public T? Data { get; set; }
}
