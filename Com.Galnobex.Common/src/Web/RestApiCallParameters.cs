using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Interfaces.Web;
using System;
using System.Collections.Generic;
using System.Web;

namespace Com.Galnobex.Common.Web
{
  /// <summary>
  /// MaxTryCount starts at 1, so without a factory or an explicit setting a call is made only once.
  /// </summary>
  public class RestApiCallParameters : IRestApiCallParameters
  {
    #region Static Methods

    public static IRestApiCallParameters NoTrace = new RestApiCallParameters { Trace = false };
    public static IRestApiCallParameters ErrorOnlyTrace = new RestApiCallParameters { TraceErrorsOnly = true };
    public static IRestApiCallParameters WithBreakOnError = new RestApiCallParameters { BreakOnError = true };
    /// <summary>
    /// The default instance is a single shared object, so changing its settable properties affects
    /// every caller that uses Default.
    /// </summary>
    public static readonly IRestApiCallParameters Default = new RestApiCallParameters { };

    /// <summary>
    /// When retryTimeout is above 1, MaxTryCount becomes int.MaxValue, so attempts are effectively
    /// unbounded; a value of 0 or 1 gives exactly one attempt. For example, retryTimeout 5 means
    /// unlimited tries, while retryTimeout 1 means a single try.
    /// </summary>
    public static IRestApiCallParameters CreateWithProcessing(Func<IReadOnlyList<(string Key, string Value)>> contentPairsGetter,
          Func<IRestApiResponse, bool>? resultAction = null, int retryTimeout = 0, bool trace = true)
        => new RestApiCallParameters
        {
            ContentPairsGetter = contentPairsGetter,
            ResultAction = resultAction,
            RetryTimeout = retryTimeout,
            MaxTryCount = (retryTimeout > 1) ? int.MaxValue : 1,
            Trace = trace
        };

    /// <summary>
    /// Создать параметры вызова с заданным количеством попыток
    /// </summary>
    /// <param name="maxAttempts">Количество попыток</param>
    /// <param name="retryDelay">Задержка перед попыткой (в секундах)</param>
    /// <returns></returns>
    public static IRestApiCallParameters CreateForFixedRetryCount(int maxAttempts, int retryDelay)
        => new RestApiCallParameters
        {
            RetryTimeout = retryDelay, // Задержка перед попыткой (в секундах)
            MaxTryCount = Math.Max(1, maxAttempts) // Количество попыток
        };

    /// <summary>
    /// The delay is in milliseconds, while RetryTimeout in the other factories is in seconds. Only
    /// the two debug fields are set; everything else keeps its default.
    /// </summary>
    public static IRestApiCallParameters CreateForArtificialDelay(int msecsDelay, bool throwEx = false)
        => new RestApiCallParameters { ArtificialDebugDelay = msecsDelay, ThrowArtificialException = throwEx };
    #endregion

    /// <summary>
    /// A delegate rather than a fixed list, so the pairs are produced only when the getter is
    /// invoked.
    /// </summary>
    public Func<IReadOnlyList<(string Key, string Value)>>? ContentPairsGetter { get; set; }
    public int RetryTimeout { get; set; }
    public Func<IRestApiResponse, bool>? ResultAction { get; set; }

    #region IControllerCallParameters Members

    /// <summary>
    /// This defaults to true, unlike the other flags, so a bare new instance already uses the
    /// alternate client.
    /// </summary>
    public bool UseAltClient { get; set; } = true;
    public int ArtificialDebugDelay { get; set; }
    public bool ThrowArtificialException { get; set; }
    public bool UriIsFull { get; set; }
    public bool Trace { get; set; }
    public bool TraceErrorsOnly { get; set; }
    public bool BreakOnError { get; set; }
    public string? Payload { get; set; }
    public ContentType? PayloadType { get; set; }
    public HeaderPair[]? Headers { get; set; }

    // Пауза перед отсылкой результата (нужна для варианта, когда в запросе хочется вернуть состояние сервера (состояние
    // процесса, например) как результат выполнения запроса (не рекомендуются использовать никакие внешние флаги и Task-и в
    // действиях, связанных с HTTP-запросами , поэтому "последниее состояние" определяется с помощью проверки состояния в "будущем" )
    public int PostReturnDelay { get; set; }

    /// <summary>
    /// Максимальное количество вызовов (для случая вызова с повторными попытками)
    /// </summary>
    public int MaxTryCount { get; set; } = 1;
    #endregion
  }
}
