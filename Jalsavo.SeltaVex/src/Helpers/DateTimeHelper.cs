using System;

namespace Jalsavo.SeltaVex.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Unspecified values are treated as local time. Utc and Local kinds keep their own
        /// offsets.
        /// </summary>
        public static DateTimeOffset ConvertToDateTimeOffset(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
            }
            
            return new DateTimeOffset(dateTime);
        }
        
        /// <summary>
        /// Converts the provided <see cref="DateTimeOffset"/> to a UTC string representation.
        /// </summary>
        /// <param name="dateTimeOffset">Instance to get UTC string reperstation from.</param>
        /// <returns>The UTC string representation of the provided <see cref="DateTimeOffset"/>.</returns>
        public static string ToUtcString(this DateTimeOffset dateTimeOffset)
        {
            // Seconds precision with a literal Z, e.g. 2024-03-05T14:07:09Z. Sub-second parts are
            // dropped.
            return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Converts the provided <see cref="DateTimeOffset"/> to a UTC string representation including milliseconds.
        /// </summary>
        /// <param name="dateTimeOffset">Instance to get UTC string representation including milliseconds from.</param>
        /// <returns>The UTC string representation including milliseconds of the provided <see cref="DateTimeOffset"/>.</returns>
        public static string ToUtcStringWithMilliseconds(this DateTimeOffset dateTimeOffset)
        {
            // Like ToUtcString but with three fractional digits, e.g. 2024-03-05T14:07:09.123Z.
            return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }
    }
}
