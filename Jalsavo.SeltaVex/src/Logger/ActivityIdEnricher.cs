using System.Diagnostics;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Adds the id of the current activity (e.g. the running request) as ActivityId, when there is one.
    /// </summary>
    public class ActivityIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
        {
            var activityId = Activity.Current?.Id;
            if (activityId != null) logEvent.AddPropertyIfAbsent(factory.CreateProperty("ActivityId", activityId));
        }
    }

    public static class ActivityIdEnricherExtensions
    {
        public static LoggerConfiguration WithActivityId(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.With<ActivityIdEnricher>();
        }
    }
}
