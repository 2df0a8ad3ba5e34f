/*
 * Throws ArgumentNullException, named by name, for null and also for an empty string;
 * whitespace-only strings and any non-null object pass.
 */
using System;

namespace Branebex.Common.Utility
{
    public static class Guard
    {
        public static void ArgumentNotNullOrEmpty(object value, string name)
        {

            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
            if (value is string && string.Empty.Equals(value))
            {
                throw new ArgumentNullException(name);
            }

        }
    }
}
