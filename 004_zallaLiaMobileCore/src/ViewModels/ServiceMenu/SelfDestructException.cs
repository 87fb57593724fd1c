/*
 * Declares a custom exception type whose three constructors pass any message to the Exception
 * base.
 */
using System;

namespace zallaLia.Mobile.Core.ViewModels.ServiceMenu 
{
    public class SelfDestructException : Exception
    {
        public SelfDestructException() 
        {
        }

        public SelfDestructException(string message) : base(message) 
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public SelfDestructException(string message, System.Exception inner) : base(message, inner) 
        {
        }
    }
}
