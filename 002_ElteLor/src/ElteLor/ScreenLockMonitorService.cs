/*
 * Polls once a second and treats the lack of a foreground window as a locked screen. On the change
 * to locked it stops the application host, and on the change back it starts it again.
 * _isScreenLocked remembers the last seen state, so stop and start run only on a transition, not
 * on every poll.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ElteLor;

public class ScreenLockMonitorService : BackgroundService
{
    private readonly ILogger<ScreenLockMonitorService> _logger;
    private readonly IHost _host;
    /// <summary>
    /// Starts as false, so if the first poll already sees a lock, the host is stopped at once.
    /// </summary>
    private bool _isScreenLocked = false;

    public ScreenLockMonitorService(ILogger<ScreenLockMonitorService> logger, IHost host)
    {
        _logger = logger;
        _host = host; 
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Začínáme sledování zamčení obrazovky.");

        while (!stoppingToken.IsCancellationRequested)
        {
            // IsScreenLocked is called a second time in the else branch, so the two checks can see
            // different states within one pass.
            if (IsScreenLocked() && !_isScreenLocked)
            {
                _logger.LogInformation("Obrazovka byla uzamčena. Zastavuji naslouchání na portu.");
                _isScreenLocked = true;
                StopListening(stoppingToken); 
            }
            else if (!IsScreenLocked() && _isScreenLocked)
            {
                _logger.LogInformation("Obrazovka byla odemčena. Obnovuji naslouchání na portu.");
                _isScreenLocked = false;
                StartListening(); 
            }

            await Task.Delay(1000, stoppingToken); 
        }
    }

    private bool IsScreenLocked()
    {
        var hwnd = User32.GetForegroundWindow();
        // A zero handle from GetForegroundWindow is the only thing treated as a lock.
        return hwnd == IntPtr.Zero; 
    }

    private void StopListening(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Pozastavuji naslouchání na portu...");
        // Blocks this loop until the host's StopAsync completes.
        _host.StopAsync(CancellationToken.None).Wait();
    }

    private void StartListening()
    {
        _logger.LogInformation("Obnovuji naslouchání na portu...");
        _host.StartAsync().Wait();
    }
}
