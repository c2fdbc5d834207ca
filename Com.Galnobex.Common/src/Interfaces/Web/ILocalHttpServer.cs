/*
 * A disposable localhost server: Listen returns a LocalhostServerError status, and ListeningOn
 * lists integers.
 */
using Com.Galnobex.Common.Definitions;

namespace Com.Galnobex.Common.Interfaces.Web
{
    public interface ILocalHttpServer : IDisposable
    {
        LocalhostServerError Listen();
        void Stop();

        int[] ListeningOn { get; }
        bool IsListening { get; }
    }
}
