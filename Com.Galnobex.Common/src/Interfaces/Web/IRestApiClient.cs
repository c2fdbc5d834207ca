/*
 * Exposes only a connection-status change event, whose handlers receive plain EventArgs.
 */
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Com.Galnobex.Common.Interfaces.Pattern;

namespace Com.Galnobex.Common.Interfaces.Web
{
    public interface IRestApiClient
    {
        event EventHandler ConnectionStatusChanged;
    }
}
