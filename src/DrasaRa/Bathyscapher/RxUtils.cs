using System;

namespace DrasaRa.Bathyscapher
{
    public static class RxUtils
    {
        /// <summary>
        /// Disposes the subscription and clears the field, so calling it twice, or on a field
        /// never set, does nothing.
        /// </summary>
        public static void SafeUnsubscribe<T>(ref T subscription) where T : class, IDisposable
        {
            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }
        }

        /// <summary>
        /// Disposes without clearing the field; a null subscription is skipped.
        /// </summary>
        public static void SafeUnsubscribe(this IDisposable subscription)
        {
            if (subscription != null)
            {
                subscription.Dispose();
            }
        }
    }
}
