/*
 * Keeps each user's preferred analytics date span in their CMS profile settings under a single
 * key. Reads never throw: an empty name, a missing or non-int stored value, or a profile error all
 * give 30 days. Writes accept only values listed in Constants.SupportedDateSpanDays, and rethrow
 * storage errors after logging them. The current-user variants take the name from the HTTP context
 * and then defer to the username-based methods.
 */
using System.Security.Claims;
using EPiServer.Shell.Profile;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services
{
    /// <summary>
    /// Service for managing per-user connector settings
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<UserSettingsService> _logger;
        private readonly IProfileRepository _profileRepository;
        /// <summary>
        /// The one profile settings key shared by reads and writes. Changing it would hide every
        /// span already stored.
        /// </summary>
        private const string DateSpanKey = "TalneTor.DateSpanDays";

        public UserSettingsService(
            IHttpContextAccessor httpContextAccessor,
            ILogger<UserSettingsService> logger,
            IProfileRepository profileRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _profileRepository = profileRepository;
        }

        /// <inheritdoc />
        public Task<UserAnalyticsSettings> GetUserSettingsAsync(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                // Returns the default without touching the profile repository, and keeps a null
                // username as an empty string.
                return Task.FromResult(new UserAnalyticsSettings
                {
                    Username = username ?? string.Empty,
                    DateSpanDays = 30
                });
            }

            try
            {
                var profile = _profileRepository.GetOrCreateProfile(username);
                
                // The stored value is used only if it is boxed as an int. For example, a stored
                // long or string 14 falls back to 30.
                int dateSpanDays = 30; // Default value
                
                // Try to get DateSpanDays from profile
                if (profile.Settings.TryGetValue(DateSpanKey, out var value) && value is int days)
                {
                    dateSpanDays = days;
                }

                // LastModified is the time of this read, not when the setting was saved.
                return Task.FromResult(new UserAnalyticsSettings
                {
                    Username = username,
                    DateSpanDays = dateSpanDays,
                    LastModified = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting user settings for {Username}", username);
                // The error path omits LastModified, so it keeps its type default.
                return Task.FromResult(new UserAnalyticsSettings
                {
                    Username = username,
                    DateSpanDays = 30
                });
            }
        }

        /// <inheritdoc />
        public Task<UserAnalyticsSettings> UpdateDateSpanAsync(string username, int dateSpanDays)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("Username cannot be empty", nameof(username));
            }

            // Validation runs before the profile is loaded. For example, 45, if not in the
            // supported set, throws an exception that lists the allowed values.
            if (!Constants.SupportedDateSpanDays.Contains(dateSpanDays))
            {
                throw new ArgumentException($"Date span must be one of: {string.Join(", ", Constants.SupportedDateSpanDays)} days", nameof(dateSpanDays));
            }

            try
            {
                var profile = _profileRepository.GetOrCreateProfile(username);
                // Overwrites any earlier value under the key, and Save persists the whole profile.
                profile.Settings[DateSpanKey] = dateSpanDays;
                _profileRepository.Save(profile);

                _logger.LogInformation(
                    "Updated date span to {Days} days for user {Username}",
                    dateSpanDays,
                    username);

                 return Task.FromResult(new UserAnalyticsSettings
                {
                    Username = username,
                    DateSpanDays = dateSpanDays,
                    LastModified = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating date span for {Username}", username);
                // Unlike reads, failed writes propagate to the caller.
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<int> GetCurrentUserDateSpanAsync()
        {
            var username = GetCurrentUsername();
            if (string.IsNullOrEmpty(username))
            {
                // Unauthenticated requests get the 30-day default instead of an error.
                return 30; // Default if not authenticated
            }

            var settings = await GetUserSettingsAsync(username);
            return settings.DateSpanDays;
        }

        /// <inheritdoc />
        public async Task<UserAnalyticsSettings> UpdateCurrentUserDateSpanAsync(int dateSpanDays)
        {
            var username = GetCurrentUsername();
            if (string.IsNullOrEmpty(username))
            {
                // Updates require a signed-in user, whereas reads quietly default.
                throw new InvalidOperationException("No authenticated user found");
            }

            return await UpdateDateSpanAsync(username, dateSpanDays);
        }

        /// <summary>
        /// Gets the current authenticated username
        /// </summary>
        private string GetCurrentUsername()
        {
            try
            {
                var httpContext = _httpContextAccessor.HttpContext;
                // The "== true" comparison treats any null in the chain as not authenticated.
                if (httpContext?.User?.Identity?.IsAuthenticated == true)
                {
                    // An authenticated identity without a name yields an empty string, which the
                    // callers treat like an anonymous user.
                    return httpContext.User.Identity.Name ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error getting current username");
            }

            // Any failure or an anonymous user ends here with an empty string.
            return string.Empty;
        }
    }
}
