/*
 * Common response result: a success flag, a data-availability flag and error text.
 */
namespace Com.Galnobex.Common.Interfaces.Web
{
    public interface IResponseBase
    {
        bool   Success { get; }
        bool   IsDataAvailable { get; }
        string Error { get; }
    }
}
