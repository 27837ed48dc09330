// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The envelope every JSON answer is wrapped in, and the marker for endpoints that the
// subscription gate lets through.
namespace ApiStandIn;

/// <summary>{ "isSuccess", "message", "data" } as the UI's ResponseModel / APIResponseDTO read it.</summary>
public sealed record Envelope(bool IsSuccess, string? Message, object? Data);

public static class Api
{
    public static IResult Ok(object? data, string? message = null) =>
        Results.Json(new Envelope(true, message, data));

    /// <summary>A failure the UI shows: isSuccess false with a message, status 200 unless given.</summary>
    public static IResult Fail(string message, int statusCode = StatusCodes.Status200OK) =>
        Results.Json(new Envelope(false, message, null), statusCode: statusCode);

    public static IResult NotFound(string message) => Fail(message, StatusCodes.Status404NotFound);

    /// <summary>400 with an errors object, which APIService flattens into "Validation Error(s): ...".</summary>
    public static IResult Invalid(Dictionary<string, string[]> errors) =>
        Results.Json(new { isSuccess = false, message = "Validation failed.", data = (object?)null, errors },
            statusCode: StatusCodes.Status400BadRequest);

    /// <summary>Marks an endpoint (or a group) as answered whether or not the store is paid.</summary>
    public static TBuilder Ungated<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder =>
        builder.WithMetadata(UngatedMarker.Instance);
}

public sealed class UngatedMarker
{
    public static readonly UngatedMarker Instance = new();
    private UngatedMarker() { }
}
