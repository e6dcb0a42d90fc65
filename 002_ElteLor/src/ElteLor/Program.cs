using ElteLor;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http.Features;
using System.Net;
using Serilog;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace ElteLor;

public class Program
{
    public static void Main(string[] args)
    {
        // Per-user log location under the local application data folder. CreateDirectory builds
        // any missing folders and does nothing when they already exist.
        var logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AlriDor",
            "ElteLor",
            "log.txt");

        Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);

        Console.WriteLine("Inicializace Serilogu...");

        // With daily rolling the file sink adds a date to the file name, and only the 31 newest
        // files are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(logPath,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        Console.WriteLine("Serilog byl inicializován.");
        Log.Information("Serilog byl úspěšně nakonfigurován.");

        // Runs on every start, before the host is built. A failure here is only logged, so startup
        // continues.
        EnsureDalviRixProtocolRegistered();

        WebApplicationBuilder builder;

        try
        {
            // Rethrowing stops startup, so the service never runs without a registered license.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("<syncfusion-license-key>");
            Log.Information("Syncfusion licence byla úspěšně registrována.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Syncfusion licence se nepodařilo registrovat.");
            throw;
        }

        builder = WebApplication.CreateBuilder(args);

        // Nastavení Serilogu, takže všechna logování v aplikaci budou využívat Serilog
        builder.Host.UseSerilog();

        // Přidání služeb do DI kontejneru
        builder.Services.AddCors(); // Pokud chceš povolit CORS pro všechny domény

        builder.Services.AddControllers();
        builder.Services.AddEndpointsApiExplorer();   

        // Both services start and stop together with the host. ScreenLockMonitorService receives
        // IHost and starts and stops this same host.
        builder.Services.AddHostedService<ScreenLockMonitorService>();
        builder.Services.AddHostedService<WorkerService>();
        // Kde user32.dll chybí (mimo Windows), sledování zamčení obrazovky selže a zaloguje se; agent běží dál.
        builder.Services.Configure<HostOptions>(o => o.BackgroundServiceExceptionBehavior = BackgroundServiceExceptionBehavior.Ignore);

        // The PFX is read once, before Kestrel is configured, and the same certificate instance is
        // used for the HTTPS endpoint below.
        var cert = CertificateHelper.GetCertificate("ElteLor.Resources.ElteLor.pfx", "<pfx-password>");

        builder.WebHost.ConfigureKestrel(options =>
        {
            // This is the only endpoint, so the API is reachable only from the same machine, on
            // this fixed port.
            options
            .Listen(IPAddress.Loopback, 44345, listenOptions =>
            {
                Log.Information("Načítá se certifikát");
                listenOptions.UseHttps(cert);
            });
        });

        // Build aplikace
        var app = builder.Build();

        // Konfigurace HTTP pipeline
        app.UseHttpsRedirection();
        // Any origin and any header are allowed, limited to GET and POST, so pages served from
        // other origins can call this local API from a browser.
        app.UseCors(policy =>
        {
            policy.AllowAnyOrigin()
                  .AllowAnyHeader()
                  .WithMethods("GET", "POST");
        });

        app.UseRouting();

        // Mapování controllerů
        app.MapControllers();    

        try
        {
            Log.Information("Aplikace se spouští...");            
            // Run blocks until the host shuts down. A failure during it is logged as fatal and
            // rethrown.
            app.Run();            
            Log.Information("Aplikace se ukončila.");
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Aplikace selhala při spuštění.");
            throw;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    private static void EnsureDalviRixProtocolRegistered()
    {
        try
        {
            // Získáme plnou cestu k aktuálně spuštěnému ElteLor.exe
            string? exePath = Environment.ProcessPath;

            if (string.IsNullOrWhiteSpace(exePath))
            {
                // Fallback for when ProcessPath is not available. Without any path, registration
                // is skipped.
                exePath = Process.GetCurrentProcess().MainModule?.FileName;
            }

            if (string.IsNullOrWhiteSpace(exePath))
            {
                Log.Warning("Nepodařilo se zjistit cestu ke spuštěnému ElteLor.exe. Registrace protokolu dalvirix:// nebyla provedena.");
                return;
            }

            // Zápis do HKCU => per-user registrace, jen pro aktuálně přihlášeného uživatele
            using (var root = Registry.CurrentUser.CreateSubKey(@"Software\Classes\dalvirix"))
            {
                // The default value is the scheme's display name. The empty "URL Protocol" value
                // is what marks the key as a URL scheme handler for the Windows shell.
                root.SetValue(null, "URL:DalviRix Protocol", RegistryValueKind.String);
                root.SetValue("URL Protocol", "", RegistryValueKind.String);
            }

            using (var commandKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\dalvirix\shell\open\command"))
            {
                // Uvozovky okolo cesty jsou důležité kvůli případným mezerám v názvu složek
                // "%1" je parametr, který OS předá (tj. dalvirix://...)
                string command = $"\"{exePath}\" \"%1\"";
                commandKey.SetValue(null, command, RegistryValueKind.String);
            }

            // The keys are rewritten on every start, so the registered command always points to
            // the location the executable last ran from.
            Log.Information("Protokol dalvirix:// byl ověřen/zaregistrován pro aktuálního uživatele. EXE: {ExePath}", exePath);
        }
        catch (Exception ex)
        {
            // Nechceme shodit celý proces, takže jen zalogujeme chybu
            Log.Error(ex, "Nepodařilo se ověřit nebo zaregistrovat protokol dalvirix:// do registrů aktuálního uživatele.");
        }
    }
}
