/*
 * Extension methods that walk an exception's inner chain. One joins each level's message and stack
 * trace into one string; the other collects every exception of a given type, searching through
 * AggregateException children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branebex.Common.Utility
{
    public static class ExceptionHelper
    {
        public static string GetFullExceptionMessage(this Exception ex)
        {
            // Each level reads "Message|StackTrace", and inner levels follow after a newline and a
            // tab. An exception that was never thrown has a null StackTrace and contributes
            // "Message|".
            var message = ex.Message + "|" + ex.StackTrace;
            if (ex.InnerException != null)
            {
                message += ("\n\t" + GetFullExceptionMessage(ex.InnerException));
            }
            return message;
        }
        /// <summary>
        /// 查找指定类型的异常
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindException<T>(this Exception ex) where T : Exception
        {
            List<T> exceptions = new List<T>();
            // For an AggregateException only its InnerExceptions are searched. The aggregate
            // itself is never matched, even when T is AggregateException or Exception. Otherwise
            // the outer match comes before the inner ones.
            if (ex is AggregateException aggregateException)
            {
                exceptions.AddRange(aggregateException.InnerExceptions.SelectMany(x => x.FindException<T>()));
            }
            else
            {
                if (ex is T exception)
                {
                    exceptions.Add(exception);
                }
                if (ex.InnerException != null)
                {
                    exceptions.AddRange(ex.InnerException.FindException<T>());
                }
            }
            return exceptions;
        }
    }
}
