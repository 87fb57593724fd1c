using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Yields the exception first, then each inner exception in turn until one is null; a null
        /// input yields nothing.
        /// </summary>
        public static IEnumerable<Exception> ExceptionAndInnerExceptions(this Exception exception)
        {
            //https://stackoverflow.com/questions/9827647/get-list-of-all-exceptions/
            //we cant just do exception.InnerException.InnerException because we dont know what depth the exceptions are
            //recursion is not the best way to do this because we cant just stop in the middle of a recursive function
            //this is a much simpler (and cheaper) system of getting all exceptions and innerexceptions.
            while (exception != null)
            {
                yield return exception;
                exception = exception.InnerException;
            }
        }

        public static string FullErrorMessage(this Exception exception)
            => string.Concat(exception.ExceptionAndInnerExceptions().Select(e => ". " + e.Message)).Substring(2);
    }
}
