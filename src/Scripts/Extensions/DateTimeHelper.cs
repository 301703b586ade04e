/*
 * Gives Unix timestamps in whole seconds.
 */
using System;

namespace BravoNo {
    public static class DateTimeHelper {
        // Seconds since the Unix epoch
        public static long UTCTimestamp() {
            return DateTime.UtcNow.Timestamp();
        }

        public static long Timestamp(this DateTime self) {
            // Converting to UTC first makes local times count correctly; the cast drops fractional
            // seconds.
            return (long)(self.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
        }
    }
}
