namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Selected HTTP status codes.
/// </summary>
public enum HttpStatusIndicatorCode
{
    /// <summary>Continue</summary>
    Continue = 100,
    /// <summary>Ok</summary>
    Ok = 200,
    /// <summary>Created</summary>
    Created = 201,
    /// <summary>Accepted</summary>
    Accepted = 202,
    /// <summary>Moved permanently</summary>
    MovedPermanently = 301,
    /// <summary>Found</summary>
    Found = 302,
    /// <summary>Not modified</summary>
    NotModified = 304,
    /// <summary>Bad request</summary>
    BadRequest = 400,
    /// <summary>Forbidden</summary>
    Forbidden = 403,
    /// <summary>Not found</summary>
    NotFound = 404,
    /// <summary>Method not allowed</summary>
    MethodNotAllowed = 405,
    /// <summary>Internal server error</summary>
    InternalServerError = 500,
}
