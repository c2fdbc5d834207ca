/*
 * Joins an exception's messages with newlines, outermost first. An AggregateException instead
 * lists only the messages of its direct inner exceptions.
 */
using System;

namespace Com.Galnobex.Common.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Extract the full message including inner exceptions
        /// </summary>
        public static string? GetCascadingMessage(this Exception self)
        {
            string? ret = null;

            if (self is AggregateException ae)
            {
                foreach (Exception? iex in ae.InnerExceptions)
                {
                    if (ret.HasValue())
                        ret += "\n";
                    ret += iex.Message;  
                }
                return ret;
            }

            Exception? ex = self;
            
            // Each message is appended while following InnerException, with a newline only between
            // entries.
            while (ex != null)
            {
                Exception? iex = ex.InnerException;
                ret += ex.Message;
                if(iex != null)
                    ret += "\n";
                ex = iex;
            }

            return ret;
        }
    }
}
