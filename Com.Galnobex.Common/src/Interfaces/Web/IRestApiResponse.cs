/*
 * Extends the base response with a ResponseHeader, a message and the raw JSON text, which can be
 * read back as a single object or as a list.
 */
using Com.Galnobex.Common.Definitions;
using System.Text.Json.Serialization;

namespace Com.Galnobex.Common.Interfaces.Web
{
    public interface IRestApiResponse : IResponseBase
    {
        ResponseHeader Header     { get; }

        string       Message    { get; }
        string       RawJson    { get; }

        T              Get<T>(JsonConverter[] overrideConverters = null) where T : class;
        List<T>        GetList<T>(JsonConverter[] overrideConverters = null) where T : class;
        /// <summary>
        /// Reads the JSON as T, then returns the extractor's result; TE must be a class with a
        /// parameterless constructor.
        /// </summary>
        TE             GetAndExtract<T, TE>(Func<T, TE> extractor, JsonConverter[] overrideConverters = null) where T : class where TE : class, new();
    }
}
