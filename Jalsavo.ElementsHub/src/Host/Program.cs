using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Jalsavo.ElementsHub.Business.Core;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Logger.Extensions;
using Jalsavo.SeltaVex.Services.Ioc;
using Velopack;
using IAppService = Jalsavo.ElementsHub.Business.Core.IAppService;

namespace Jalsavo.ElementsHub.Host;

public class Program
{
    private static async Task Main(string[] args)
    {
        // Velopack must be the first line
        VelopackApp.Build().Run();

        // Velopack's Run may handle install or update hooks and exit before any host is built, so
        // nothing should come before it.
        var builder = WebApplication.CreateBuilder(args);

        // Initialize application launcher with command-line arguments
        AppLauncher.Launch(args, builder.Configuration);
        
        RLog.Info("Initializing " + AppService.ProductName + "...");
        builder.Host.UseRLog();

        AppLauncher.ConfigureKestrel(builder);

        var app = builder.Build();
        
        // The service provider exists only after Build, so the container cannot be initialized any
        // earlier.
        Ioc.Initialize(app.Services);

        var appService = app.Services.GetRequiredService<IAppService>();

        // The app service is initialized before AppLauncher signals readiness, so clients are
        // never told the service is ready before it is.
        appService.Initialize();
        // Informs platform/launcher barrier that web service is ready
        AppLauncher.Initialize(appService);

        // Middleware runs in registration order, so the exception handler must come first to wrap
        // everything after it.
        app.UseGlobalExceptionHandler();

        // Clear default file names and add only index.html
        DefaultFilesOptions defaultFilesOptions = new DefaultFilesOptions();
        defaultFilesOptions.DefaultFileNames.Clear();
        defaultFilesOptions.DefaultFileNames.Add("index.html");
        // UseDefaultFiles only rewrites the URL and must precede UseStaticFiles, which actually
        // serves the file.
        app.UseDefaultFiles(defaultFilesOptions);

        // Enable serving static files from wwwroot
        app.UseStaticFiles();

        // Redirect /app to /app/index.html for SPA routing support
        app.MapGet("/app", context =>
        {
            context.Response.Redirect("/app/index.html");
            return Task.CompletedTask;
        });
        
        app.MapControllers();

        AppLauncher.UseSwagger(app);
        
        RLog.Info("Initialization completed, starting server...");
            
        // Blocks until the host stops; shutdown and log closing run only afterwards.
        app.Run();

        // Server has been stopped 
        await appService.Shutdown();
        RLog.Info(AppService.ProductName + " stopped.");
        // Closed last so the shutdown messages above are still written.
        RLog.Close();
    }
}
