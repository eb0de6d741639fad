/*
 * Builds a service container with logging and the scan engine, runs one scan, prints each result's
 * status, summary and detail pairs, then the health score, and finally reads back how many reports
 * the history store holds.
 */
using Microsoft.Extensions.DependencyInjection;
using IxriZo.ScanEngine;
using IxriZo.ScanEngine.Abstractions;

// Runs one smart scan with every registered check and prints what it found.
using var services = new ServiceCollection()
    .AddLogging()
    .AddScanEngine()
    .BuildServiceProvider();

var report = await services.GetRequiredService<IScanEngine>().RunScanAsync();

foreach (var result in report.Results)
{
    Console.WriteLine($"{result.DisplayName} [{result.Status}]: {result.Summary}");
    foreach (var (name, value) in result.Details)
    {
        Console.WriteLine($"    {name}: {value}");
    }
}

Console.WriteLine($"Health score: {report.HealthScore}/100");

var history = await services.GetRequiredService<IScanHistoryStore>().GetHistoryAsync();
Console.WriteLine($"Scans in history: {history.Count}");
