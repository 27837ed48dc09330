namespace MELNOVO.Common.Domain.APIs;

/// <summary>
/// The envelope that every API answer comes in. APIService sets IsSuccess and Message by name
/// when it turns a failed call into a result.
/// </summary>
public class ResponseModel<T>
{
    public bool IsSuccess { get; set; }
    public string? Message { get; set; }
    public T? Data { get; set; }

    /// <summary>
    /// The business rule messages of a refused request. A framework validation answer carries an
    /// "errors" object instead, which does not fit here, so APIService flattens that one itself.
    /// </summary>
    public List<string>? Errors { get; set; }
}
