using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Logging.Pattern;

namespace Galnobex.Tests;

public class LoggingTests
{
    [Fact]
    public void DefaultLoggerWritesToTheUsersLogFileAndServesAsTheGenericLogger()
    {
        var marker = Guid.NewGuid().ToString();

        LoggerSource.Default.WarningCallerLog(marker);
        GenericLogger.Logger.ErrorCallerLog(marker + "-generic");

        var text = TestSetup.LogText();
        Assert.Contains($"WARN\t| {nameof(DefaultLoggerWritesToTheUsersLogFileAndServesAsTheGenericLogger)}: {marker}", text);
        Assert.Contains($"ERROR\t| {nameof(DefaultLoggerWritesToTheUsersLogFileAndServesAsTheGenericLogger)}: {marker}-generic", text);
    }

    [Fact]
    public void ExceptionLogWritesTheCallersFormattedMessageBeforeTheException()
    {
        var marker = Guid.NewGuid().ToString();

        LoggerSource.Default.ExceptionLog(new InvalidOperationException("disk full"), false, "Saving {0} failed", marker);

        Assert.Contains($"| Saving {marker} failed\ndisk full", TestSetup.LogText());
    }
}
