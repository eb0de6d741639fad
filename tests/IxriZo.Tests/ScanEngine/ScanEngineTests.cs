/*
 * Tests the scan engine end to end and in parts. The registered checks run in a fixed order, and
 * the report is scored and stored. The score rule's arithmetic is checked. A throwing check
 * becomes an Error result while cancellation still ends the scan. History survives a new store
 * instance, and a malformed history file reads as empty.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.ScanEngine;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Engine;
using IxriZo.ScanEngine.History;
using IxriZo.ScanEngine.Models;

namespace IxriZo.Tests.ScanEngine;

public class ScanEngineTests
{
    /// <summary>
    /// RunAsync calls run synchronously, so a throwing run throws inside the engine's Task.Run
    /// delegate and surfaces on await.
    /// </summary>
    private sealed class FakeProvider(string id, Func<ScanResult> run) : IScanProvider
    {
        public string Id => id;
        public string DisplayName => id;
        public Task<ScanResult> RunAsync(CancellationToken cancellationToken = default) => Task.FromResult(run());
    }

    private static ScanResult Result(string id, ScanStatus status) =>
        new() { ProviderId = id, DisplayName = id, Status = status, Summary = "" };

    [Fact]
    public async Task SmartScan_RunsEveryCheckInOrder_ScoresAndKeepsTheReport()
    {
        using var temp = new TempDirectory();
        // The store added after AddScanEngine is the one resolved, which keeps the history in the
        // temporary folder.
        await using var services = new ServiceCollection()
            .AddLogging()
            .AddScanEngine()
            .AddSingleton<IScanHistoryStore>(new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path))
            .BuildServiceProvider();

        var report = await services.GetRequiredService<IScanEngine>().RunScanAsync();

        // The expected list fixes the registration order, which the engine keeps.
        Assert.Equal(
            ["system-information", "startup-applications", "disk-space-analysis", "temporary-files-estimation", "windows-version-check"],
            report.Results.Select(r => r.ProviderId));
        // Real checks on the test machine give statuses that vary, so the score is compared with
        // the calculator's output rather than a constant.
        Assert.Equal(new HealthScoreCalculator().Calculate(report.Results), report.HealthScore);
        var stored = Assert.Single(await services.GetRequiredService<IScanHistoryStore>().GetHistoryAsync());
        Assert.Equal(report.HealthScore, stored.HealthScore);
        Assert.Equal(report.Results.Select(r => r.Status), stored.Results.Select(r => r.Status));
    }

    [Fact]
    public void HealthScore_TakesTenPerWarningAndTwentyFivePerCritical_ClampedAtZero()
    {
        var calculator = new HealthScoreCalculator();

        // 100 minus 10 for the warning and 25 for the critical gives 65; info, healthy and error
        // cost nothing.
        Assert.Equal(65, calculator.Calculate(
            [Result("a", ScanStatus.Info), Result("b", ScanStatus.Healthy), Result("c", ScanStatus.Error),
             Result("d", ScanStatus.Warning), Result("e", ScanStatus.Critical)]));
        // Five criticals take 125 points, clamped to 0.
        Assert.Equal(0, calculator.Calculate(Enumerable.Repeat(Result("x", ScanStatus.Critical), 5).ToList()));
    }

    [Fact]
    public async Task ThrowingProvider_GivesAnErrorResult_AndTheScanGoesOn_ButCancellationCancels()
    {
        using var temp = new TempDirectory();
        var engine = new ScanEngineService(
            [new FakeProvider("broken", () => throw new InvalidOperationException("WMI refused")),
             new FakeProvider("fine", () => Result("fine", ScanStatus.Warning))],
            new HealthScoreCalculator(),
            new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path),
            NullLogger<ScanEngineService>.Instance);

        var report = await engine.RunScanAsync();

        Assert.Equal(ScanStatus.Error, report.Results[0].Status);
        Assert.Contains("WMI refused", report.Results[0].Summary);
        Assert.Equal("fine", report.Results[1].ProviderId);
        // The error result costs nothing and the warning costs 10, so the score is 90.
        Assert.Equal(90, report.HealthScore);

        // An already cancelled token throws at the loop's first cancellation check, outside the
        // try, before any check runs.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => engine.RunScanAsync(new CancellationToken(canceled: true)));
    }

    [Fact]
    public async Task History_PersistsAcrossStores_AndAnUnreadableFileReadsEmpty()
    {
        using var temp = new TempDirectory();
        await new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path).AddAsync(new ScanReport
        {
            CompletedAtUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
            HealthScore = 75,
            Results = [Result("disk", ScanStatus.Warning)]
        });

        // A fresh store over the same folder reads back the first store's file.
        var reloaded = Assert.Single(await new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path).GetHistoryAsync());
        Assert.Equal(75, reloaded.HealthScore);
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), reloaded.CompletedAtUtc);
        Assert.Equal(ScanStatus.Warning, Assert.Single(reloaded.Results).Status);

        // Malformed JSON raises a JsonException, which the store turns into an empty history.
        File.WriteAllText(Path.Combine(temp.Path, "scan-history.json"), "{ not json");
        Assert.Empty(await new ScanHistoryStore(NullLogger<ScanHistoryStore>.Instance, temp.Path).GetHistoryAsync());
    }
}
