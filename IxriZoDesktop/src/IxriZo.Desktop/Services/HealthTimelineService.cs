/*
 * Builds one newest-first timeline that merges past scan results from the history store with
 * recent warning, error and critical entries from the Windows System event log. Each source is
 * loaded in its own try block, so a failure in one is logged and the other still appears. Event
 * log reading is synchronous, so it runs on the thread pool and is capped in both age and count.
 */
using System.Diagnostics.Eventing.Reader;
using Microsoft.Extensions.Logging;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.ScanEngine.Abstractions;

namespace IxriZo.Desktop.Services
{
    public class HealthTimelineService : IHealthTimelineService
    {
        /// <summary>
        /// The window is 14 days, and at most 50 System events are kept, regardless of how many
        /// fall inside that window.
        /// </summary>
        private const int LookbackDays = 14;
        private const int MaxSystemEvents = 50;

        private readonly IScanHistoryStore _scanHistoryStore;
        private readonly ILogger<HealthTimelineService> _logger;

        public HealthTimelineService(IScanHistoryStore scanHistoryStore, ILogger<HealthTimelineService> logger)
        {
            _scanHistoryStore = scanHistoryStore;
            _logger = logger;
        }

        public async Task<IReadOnlyList<HealthTimelineEntry>> GetTimelineAsync(CancellationToken cancellationToken = default)
        {
            var entries = new List<HealthTimelineEntry>();

            // Any exception from the history store is logged and swallowed, so the caller never
            // sees an error here; at worst it gets an empty or partial list.
            try
            {
                var history = await _scanHistoryStore.GetHistoryAsync(cancellationToken);
                // Scans scoring below 60 are flagged as severe.
                entries.AddRange(history.Select(scan => new HealthTimelineEntry
                {
                    TimestampUtc = scan.CompletedAtUtc,
                    Kind = HealthTimelineEntryKind.Scan,
                    Title = $"Health score: {scan.HealthScore}",
                    Detail = $"Wise Cleaner scan completed with {scan.Results.Count} check(s).",
                    IsSevere = scan.HealthScore < 60,
                }));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Health Timeline could not load scan history.");
            }

            try
            {
                var systemEvents = await Task.Run(() => ReadRecentSystemEvents(cancellationToken), cancellationToken);
                entries.AddRange(systemEvents);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Health Timeline could not read the Windows event log.");
            }

            // Both sources are sorted together on their UTC timestamps, so scans and system events
            // interleave by time.
            return entries.OrderByDescending(e => e.TimestampUtc).ToList();
        }

        private static List<HealthTimelineEntry> ReadRecentSystemEvents(CancellationToken cancellationToken)
        {
            // 14 days gives 1,209,600,000 ms, which the XPath timediff filter compares against
            // each event's age.
            var lookbackMilliseconds = TimeSpan.FromDays(LookbackDays).TotalMilliseconds;

            // Levels 1, 2 and 3 are Critical, Error and Warning in the Windows event schema, so
            // informational and verbose events are filtered out by the log service before they are
            // read.
            var query = new EventLogQuery(
                "System",
                PathType.LogName,
                $"*[System[(Level=1 or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= {lookbackMilliseconds}]]]")
            {
                ReverseDirection = true, // newest first, so the cap keeps the most recent events
            };

            using var reader = new EventLogReader(query);
            var results = new List<HealthTimelineEntry>();

            EventRecord? record;
            // The count is tested before ReadEvent, so once 50 entries are collected no further
            // record is pulled from the reader.
            while (results.Count < MaxSystemEvents && (record = reader.ReadEvent()) is not null)
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (record)
                {
                    // FormatDescription() can throw on a broken provider/message table —
                    // treat such an event as having no description.
                    string description;
                    try { description = record.FormatDescription() ?? "(no description available)"; }
                    catch { description = "(no description available)"; }

                    // Long descriptions are cut to exactly 160 characters: the first 157 plus
                    // "...".
                    if (description.Length > 160)
                    {
                        description = description[..157] + "...";
                    }

                    results.Add(new HealthTimelineEntry
                    {
                        TimestampUtc = (record.TimeCreated ?? DateTime.Now).ToUniversalTime(),
                        Kind = HealthTimelineEntryKind.SystemEvent,
                        Title = $"{record.LevelDisplayName}: {record.ProviderName}",
                        Detail = description,
                        IsSevere = record.Level is 1 or 2, // 1 = Critical, 2 = Error.
                    });
                }
            }

            return results;
        }
    }
}
