using System.Net;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Server response structure (remote client request).
/// </summary>
public class ResponseHeader
{
    /// <summary>
    /// Create a successful response from the request.
    /// </summary>
    public static ResponseHeader CreateSuccess() => new() { ReturnCode = nameof(Success).ToUpper() };

    /// <summary>
    /// Summary value
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// Result value expressed as character string.
    /// </summary>
    public string? ReturnCode { get; set; }

    /// <summary>
    /// Http status code
    /// </summary>
    public HttpStatusCode? StatusCode { get; set; }

    /// <summary>
    /// True if the request is considerd successfull.
    /// </summary>
    public bool Success => ReturnCode?.ToUpper() is "SUCCESS" or "ENTITY_NOT_FOUND" or "OK";

    /// <summary>
    /// Convenience property to handle GET requests
    /// </summary>
    public bool IsEntityNotFound => ReturnCode?.ToUpper() is "ENTITY_NOT_FOUND";

    /// <inheritdoc />
    public override string ToString() => $"{StatusCode}: {ReturnCode}";
}

/// <summary>
/// String item to be included in a collection.
/// </summary>
/// <param name="value"></param>
/// <param name="bold"></param>
public class StringItem(string value, bool bold = false)
{
    /// <summary>
    /// Value
    /// </summary>
    public string Value => value;
    /// <summary>
    /// True if Bold indicated.
    /// </summary>
    public bool Bold => bold;
}
