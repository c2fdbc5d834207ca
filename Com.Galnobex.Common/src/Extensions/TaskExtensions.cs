/*
 * Runs one of two callbacks, chosen by a boolean task's result.
 */
namespace Com.Galnobex.Common.Extensions
{
    public static class TaskExtensions
    {
        public static void React(this Task<bool> t, Action onSuccess, Action onFailure)
        {
            // Reading Result blocks until the task completes.
            if (t.Result)
                onSuccess();
            else
                onFailure();
        }
    }
}
