/*
 * Adds two UTC-formatted copies of each event's timestamp as properties, time only and date with
 * time, e.g. 14:07:09.123+02:00 yields 12:07:09.123; existing properties of those names are kept.
 */
using Serilog.Core;
using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger
{
    public class UtcTimestampEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
        {
            logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampTime", logEvent.Timestamp.UtcDateTime.ToString("HH:mm:ss.fff")));

            logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampDateTime", logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
        }
    }
}
