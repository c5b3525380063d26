using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Jalsavo.SeltaVex.Helpers;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Jalsavo.SeltaVex.Logger.Extensions
{
    /// <summary>
    /// Extensions for IHostBuilder and ILoggingBuilder from Microsoft.Extensions.Logging
    /// and Microsoft.Extensions.Hosting.
    /// </summary>
    public static class RLogHostBuilderExtensions
    {
        /// <summary>
        /// Uses RLog (Serilog) for the IHostBuilder instance.
        /// </summary>
        /// <param name="builder">IHostBuilder.</param>
        /// <param name="logger">(Optional) Serilog logger. If null, the logger from RLog.Initialize() is used.</param>
        /// <param name="dispose">If true the logger will be disposed with the application.</param>
        /// <returns></returns>
        /// <remarks>So that logger configuration is loaded from appsettings.json</remarks>
        public static IHostBuilder UseRLog(this IHostBuilder builder, ILogger? logger = null, bool dispose = false)
        {
            // See https://github.com/serilog/serilog-extensions-hosting
            return builder.UseSerilog(logger, dispose);
        }

        /// <summary>
        /// Uses RLog (Serilog) for the IHostBuilder instance.
        /// </summary>
        /// <param name="builder">IHostBuilder.</param>
        /// <param name="configureLogger">Action which is called on every <see cref="ILogger"/> instance which is used.</param>
        /// <param name="preserveStaticLogger"></param>
        /// <param name="writeToProviders"></param>
        /// <returns></returns>
        /// <remarks>Recommended for web based applications, API etc.</remarks>
        public static IHostBuilder UseRLog(this IHostBuilder builder, Action<HostBuilderContext, LoggerConfiguration> configureLogger, bool preserveStaticLogger = false, bool writeToProviders = false)
        {
            // Passes straight through to Serilog. With preserveStaticLogger false, Serilog may
            // replace the static Log.Logger that RLog.Initialize set.
            return builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);
        }

        /// <summary>
        /// See https://github.com/serilog/serilog-extensions-hosting
        /// See https://stackoverflow.com/questions/74959480/serilog-use-serilog-overload-of-ihostbuilder
        /// 
        /// Logging should have two sections: those lines which are part of configuring Serilog, 
        /// and those lines which are regular ASP.NET Core logging setup.
        /// 
        /// Uses RLog (Serilog) for the IHostBuilder instance.
        /// </summary>
        /// <param name="builder">IHostBuilder.</param>
        /// <param name="configureLogger">Action which is called on every <see cref="ILogger"/> instance which is used.</param>
        /// <param name="preserveStaticLogger"></param>
        /// <param name="writeToProviders"></param>
        /// <returns></returns>
        public static IHostBuilder UseRLog(this IHostBuilder builder, Action<HostBuilderContext, IServiceProvider, LoggerConfiguration> configureLogger, bool preserveStaticLogger = false, bool writeToProviders = false)
        {
            // Same as the overload above, but the callback also receives the service provider so
            // it can resolve services while configuring.
            return builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);
        }

        /// <summary>
        /// If RLog (Serilog) has already been initialized add the logging provider to the service provider.
        /// </summary>
        /// <param name="builder">Logging builder.</param>
        /// <returns></returns>
        public static ILoggingBuilder AddRLog(this ILoggingBuilder builder)
        {
            // If not, initialize first and add the logger using RLog.Initialize()
            // Log.Logger is never null, as it holds a silent logger until then, so IsActive tells.
            (RLog.IsActive ? Log.Logger : null).ThrowIfNull<ApplicationException>("Unable to use RLog as it is not initialized. Please call RLog.Initialize() before.");

            // Configure RLog to use the already Serilog-Logger initialized on RLog.init()
            builder.AddSerilog(Log.Logger);

            // Hands back the same builder so calls can be chained.
            return builder;
        }
    }
}
