using Microsoft.Extensions.DependencyInjection;
using IxriZo.ScanEngine.Abstractions;
using IxriZo.ScanEngine.Engine;
using IxriZo.ScanEngine.History;
using IxriZo.ScanEngine.Providers;

namespace IxriZo.ScanEngine;

/// <summary>
/// Registration order below sets the order of the IEnumerable&lt;IScanProvider&gt; collection.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddScanEngine(this IServiceCollection services)
    {
        services.AddSingleton<IHealthScoreCalculator, HealthScoreCalculator>();
        services.AddSingleton<IScanHistoryStore, ScanHistoryStore>();
        services.AddSingleton<IScanEngine, ScanEngineService>();

        services.AddScanProvider<SystemInformationProvider, ISystemInformationProvider>();
        services.AddScanProvider<StartupApplicationsProvider, IStartupApplicationsProvider>();
        services.AddScanProvider<DiskSpaceAnalysisProvider, IDiskSpaceAnalysisProvider>();
        services.AddScanProvider<TemporaryFilesEstimationProvider, ITemporaryFilesEstimationProvider>();
        // Registered only as IScanProvider. It appears in the provider collection but cannot be
        // resolved by its own type.
        services.AddScanProvider<WindowsVersionCheckProvider>();

        return services;
    }

    /// <summary>
    /// Registers a scan provider as a singleton and adds it to every ordered collection that
    /// exposes it generically (IEnumerable&lt;IScanProvider&gt; and IEnumerable&lt;TTypedInterface&gt;
    /// for typed consumers), all resolving the same single instance.
    /// Resolution order matches registration order.
    /// </summary>
    private static IServiceCollection AddScanProvider<TProvider, TTypedInterface>(this IServiceCollection services)
        where TProvider : class, TTypedInterface
        where TTypedInterface : class, IScanProvider
    {
        services.AddSingleton<TProvider>();
        // Both factories resolve the concrete singleton, so IScanProvider and the typed interface
        // hand out one shared instance. A type-mapped registration here would build a second
        // instance with its own state.
        services.AddSingleton<IScanProvider>(sp => sp.GetRequiredService<TProvider>());
        services.AddSingleton<TTypedInterface>(sp => sp.GetRequiredService<TProvider>());
        return services;
    }

    /// <summary>
    /// For providers that only participate in the generic IScanProvider collection.
    /// </summary>
    private static IServiceCollection AddScanProvider<TProvider>(this IServiceCollection services)
        where TProvider : class, IScanProvider
    {
        services.AddSingleton<IScanProvider, TProvider>();
        return services;
    }
}
