/*
 * Converts TalneTor session records into the connector's flat SessionData model, and derives
 * stable GUID keys from site names. MapToSessionData copies the two identifiers and the timestamp,
 * then reads named entries from the session's Data dictionary and substitutes defaults for absent
 * values. SiteKeyHelper builds a name-based, version-5-style GUID: it hashes a fixed namespace
 * together with the UTF-8 name using SHA-1, and the same name always yields the same GUID.
 */
using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services
{
    /// <summary>
    /// Maps TalneTor Analytics Session to our SessionData model
    /// </summary>
    public static class SessionDataMapper
    {
        /// <summary>
        /// Converts a TalneTor Session to SessionData
        /// </summary>
        public static SessionData MapToSessionData(TalneTor.Analytics.Models.Sessions.Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // Each dictionary lookup is null-tolerant, so a missing key or a null value falls back
            // to "N/A". CampaignName falls back to an empty string instead, and null session or
            // visitor ids also become empty strings.
            return new SessionData
            {
                SessionId = session.SessionId ?? string.Empty,
                VisitorId = session.VisitorId ?? string.Empty,
                Timestamp = session.Timestamp,
                Source = session.Data.GetValueOrDefault("source")?.ToString() ?? "N/A",
                Medium = session.Data.GetValueOrDefault("medium")?.ToString() ?? "N/A",
                DeviceType = session.Data.GetValueOrDefault("device_type")?.ToString() ?? "N/A",
                Browser = session.Data.GetValueOrDefault("browser_name")?.ToString() ?? "N/A",
                OperatingSystem = session.Data.GetValueOrDefault("operating_system")?.ToString() ?? "N/A",
                Country = session.Data.GetValueOrDefault("location_country_name")?.ToString() ?? "N/A",
                City = session.Data.GetValueOrDefault("location_city_name")?.ToString() ?? "N/A",
                CampaignName = session.Data.GetValueOrDefault("campaign_name")?.ToString() ?? string.Empty
            };
        }
    }

    /// <summary>
    /// Produces the GUID that SiteMappingService and TrackingCodeService both use as the site key,
    /// so both sides must derive it the same way for mappings to be found.
    /// </summary>
    internal static class SiteKeyHelper
    {
        /// <summary>
        /// Changing this namespace changes every derived key, so mappings that are already stored
        /// would no longer match any site.
        /// </summary>
        private static readonly Guid Namespace = Guid.Parse("5c9b4ef6-3d5c-4e0a-9a0f-1a1b2c3d4e5f");

        public static Guid FromName(string name)
        {
            // A null name hashes the same as an empty string, so it yields one fixed GUID rather
            // than throwing.
            return CreateV5(Namespace, name ?? string.Empty);
        }

        private static Guid CreateV5(Guid namespaceId, string name)
        {
            var namespaceBytes = namespaceId.ToByteArray();
            // Guid.ToByteArray stores the first three fields little-endian, so they are reversed
            // into big-endian order before hashing.
            SwapToBigEndian(namespaceBytes);

            var nameBytes = System.Text.Encoding.UTF8.GetBytes(name);

            // The hash input is the 16 namespace bytes followed by the name bytes.
            var data = new byte[namespaceBytes.Length + nameBytes.Length];
            Buffer.BlockCopy(namespaceBytes, 0, data, 0, namespaceBytes.Length);
            Buffer.BlockCopy(nameBytes, 0, data, namespaceBytes.Length, nameBytes.Length);

            byte[] hash;
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                hash = sha1.ComputeHash(data);
            }

            var guidBytes = new byte[16];
            // SHA-1 yields 20 bytes, and only the first 16 are kept.
            Buffer.BlockCopy(hash, 0, guidBytes, 0, 16);

            // Sets the high nibble of byte 6 to version 5 and keeps the low nibble. For example,
            // 0xA7 becomes (0xA7 & 0x0F) | 0x50 = 0x57.
            guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
            // Forces the top two bits of byte 8 to 10. For example, 0xFF becomes (0xFF & 0x3F) |
            // 0x80 = 0xBF.
            guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);

            // Reverses the fields back so that the Guid constructor, which reads them
            // little-endian, shows the hash bytes in textual order.
            SwapToLittleEndian(guidBytes);
            return new Guid(guidBytes);
        }

        private static void SwapToBigEndian(byte[] guidBytes)
        {
            SwapEndian(guidBytes);
        }

        private static void SwapToLittleEndian(byte[] guidBytes)
        {
            SwapEndian(guidBytes);
        }

        /// <summary>
        /// Reverses bytes 0–3, 4–5 and 6–7 in place. The swap undoes itself when applied twice,
        /// which is why both directional wrappers call it.
        /// </summary>
        private static void SwapEndian(byte[] guidBytes)
        {
            // Swap bytes at positions 0-3
            (guidBytes[0], guidBytes[3]) = (guidBytes[3], guidBytes[0]);
            (guidBytes[1], guidBytes[2]) = (guidBytes[2], guidBytes[1]);
            
            // Swap bytes at positions 4-5
            (guidBytes[4], guidBytes[5]) = (guidBytes[5], guidBytes[4]);
            
            // Swap bytes at positions 6-7
            (guidBytes[6], guidBytes[7]) = (guidBytes[7], guidBytes[6]);
        }
    }
}
