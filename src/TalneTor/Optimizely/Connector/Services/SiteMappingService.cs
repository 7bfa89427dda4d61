/*
 * Keeps site-to-Piwik website id mappings in the Dynamic Data Store, keyed by a GUID that
 * SiteKeyHelper derives from the application name. The read methods log failures and return empty
 * or null. Save and delete log failures and rethrow them. GetSitesWithMappingsAsync joins the CMS
 * application list with the stored mappings for display. TrackingCodeService calls
 * GetPiwikWebsiteIdForSiteAsync with a key derived the same way.
 */
using EPiServer.Applications;
using EPiServer.Data.Dynamic;
using Microsoft.Extensions.Logging;
using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services
{
    /// <summary>
    /// Service for managing site-to-Piwik mappings using Optimizely's Dynamic Data Store
    /// </summary>
    public class SiteMappingService : ISiteMappingService
    {
        private readonly DynamicDataStoreFactory _dataStoreFactory;
        private readonly IApplicationRepository _applicationRepository;
        private readonly ILogger<SiteMappingService> _logger;

        public SiteMappingService(
            DynamicDataStoreFactory dataStoreFactory,
            IApplicationRepository applicationRepository,
            ILogger<SiteMappingService> logger)
        {
            _dataStoreFactory = dataStoreFactory;
            _applicationRepository = applicationRepository;
            _logger = logger;
        }

        private DynamicDataStore GetStore()
        {
            // Every method goes through this call, so the store is created on the first use if it
            // does not exist yet.
            return _dataStoreFactory.GetStore(typeof(SitePiwikMapping))
                   ?? _dataStoreFactory.CreateStore(typeof(SitePiwikMapping));
        }

        /// <inheritdoc />
        public Task<IEnumerable<SitePiwikMapping>> GetAllMappingsAsync()
        {
            try
            {
                var store = GetStore();
                // ToList runs the query inside the try block, so store errors are caught here
                // rather than during later enumeration.
                var mappings = store.Items<SitePiwikMapping>()
                    .ToList();

                return Task.FromResult<IEnumerable<SitePiwikMapping>>(mappings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving all site mappings");
                // A store failure produces the same empty result as having no mappings at all.
                return Task.FromResult(Enumerable.Empty<SitePiwikMapping>());
            }
        }

        /// <inheritdoc />
        public Task<SitePiwikMapping?> GetMappingBySiteIdAsync(Guid siteId)
        {
            try
            {
                var store = GetStore();
                // If more than one record shares the SiteId, the first one returned by the store
                // wins.
                var mapping = store.Items<SitePiwikMapping>()
                    .FirstOrDefault(m => m.SiteId == siteId);

                // Returns null both when no mapping exists and, through the catch below, when the
                // lookup fails.
                return Task.FromResult(mapping);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving mapping for site {SiteId}", siteId);
                return Task.FromResult<SitePiwikMapping?>(null);
            }
        }

        /// <inheritdoc />
        public async Task<string?> GetPiwikWebsiteIdForSiteAsync(Guid siteId)
        {
            var mapping = await GetMappingBySiteIdAsync(siteId);
            // Null when the site has no mapping or the lookup failed. Callers such as
            // TrackingCodeService then use their default id.
            return mapping?.PiwikWebsiteId;
        }

        /// <inheritdoc />
        public Task SaveMappingAsync(SitePiwikMapping mapping)
        {
            try
            {
                var store = GetStore();
                // Looks up an existing record first so that each site keeps at most one mapping,
                // by updating rather than inserting a second one.
                var existing = store.Items<SitePiwikMapping>()
                    .FirstOrDefault(m => m.SiteId == mapping.SiteId);

                if (existing != null)
                {
                    // Update existing mapping
                    existing.PiwikWebsiteId = mapping.PiwikWebsiteId;
                    existing.SiteName = mapping.SiteName;
                    existing.ModifiedDate = DateTime.UtcNow;
                    // Saves the stored object itself, so its identity and CreatedDate are kept.
                    // Only the id, the name and ModifiedDate change.
                    store.Save(existing);

                    _logger.LogInformation(
                        "Updated mapping for site {SiteId} to Piwik website {PiwikWebsiteId}",
                        mapping.SiteId,
                        mapping.PiwikWebsiteId);
                }
                else
                {
                    // Create new mapping
                    mapping.CreatedDate = DateTime.UtcNow;
                    mapping.ModifiedDate = DateTime.UtcNow;
                    // The caller's object is modified by setting both dates to the same moment,
                    // and is then saved as a new record.
                    store.Save(mapping);

                    _logger.LogInformation(
                        "Created mapping for site {SiteId} to Piwik website {PiwikWebsiteId}",
                        mapping.SiteId,
                        mapping.PiwikWebsiteId);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving mapping for site {SiteId}", mapping.SiteId);
                // Rethrows after logging, so callers see failed writes, unlike the read methods.
                throw;
            }
        }

        /// <inheritdoc />
        public Task DeleteMappingAsync(Guid siteId)
        {
            try
            {
                var store = GetStore();
                var mapping = store.Items<SitePiwikMapping>()
                    .FirstOrDefault(m => m.SiteId == siteId);

                if (mapping != null)
                {
                    // Deletes by the store's own identity. Deleting a site that has no mapping
                    // does nothing and does not throw.
                    store.Delete(mapping.Id);
                    _logger.LogInformation("Deleted mapping for site {SiteId}", siteId);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting mapping for site {SiteId}", siteId);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<SiteWithMapping>> GetSitesWithMappingsAsync()
        {
            try
            {
                var allMappings = await GetAllMappingsAsync();
                // ToDictionary throws if two records share a SiteId. The catch below then turns
                // the whole result into an empty list.
                var mappingDict = allMappings.ToDictionary(m => m.SiteId, m => m.PiwikWebsiteId);

                // Get actual Optimizely applications/sites using the modern API
                var sites = await _applicationRepository.ListAsync().ConfigureAwait(false);
                // Keys are derived from app.Name exactly as in TrackingCodeService. Renaming an
                // application changes its key and leaves its old mapping unmatched.
                return sites
                    .Select(app =>
                    {
                        // Application.Name is a string that uniquely identifies the site
                        // We convert it to a GUID using SHA1 hash for consistency
                        var siteId = SiteKeyHelper.FromName(app.Name);
                        var hasMapping = mappingDict.TryGetValue(siteId, out var piwikWebsiteId);
                        
                        // SiteName falls back to Name when DisplayName is empty. SiteUrl is the
                        // first host URL, and is null for applications that are not
                        // IRoutableApplication.
                        return new SiteWithMapping
                        {
                            SiteId = siteId,
                            SiteName = string.IsNullOrEmpty(app.DisplayName) ? app.Name : app.DisplayName,
                            SiteUrl = (app as IRoutableApplication)?.Hosts?.FirstOrDefault()?.Url?.ToString(),
                            PiwikWebsiteId = hasMapping ? piwikWebsiteId : null,
                            IsMapped = hasMapping
                        };
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving sites with mappings");
                // Any failure, including the application listing, yields an empty list rather than
                // an exception.
                return Enumerable.Empty<SiteWithMapping>();
            }
        }
    }
}
