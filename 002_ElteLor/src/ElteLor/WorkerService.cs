/*
 * A hosted service that does no work of its own. It logs when it starts, logs through a callback
 * when the host signals stop, and otherwise waits in five-second delays until the stopping token
 * is cancelled.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ElteLor;

public class WorkerService : BackgroundService
{
    private readonly ILogger<WorkerService> _logger;

    public WorkerService(ILogger<WorkerService> logger)
    {
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("WorkerService byl spuštěn.");

        
        // The callback runs when stoppingToken is cancelled, so the stop message is logged even
        // while the loop is in the middle of a delay.
        stoppingToken.Register(() =>
        {
            _logger.LogInformation("WorkerService se zastavuje.");
        });

        
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken); 
        }

        _logger.LogInformation("WorkerService byl zastaven.");
    }
}
