/*
 * Stand-in for the CMS host: the dynamic data store, which keeps each saved object as JSON in
 * memory so that it can be found, loaded and deleted in later requests, and the user profile
 * repository that keeps each user's settings.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace EPiServer.Data
{
    public class Identity
    {
        public Guid ExternalId { get; set; }

        public static Identity NewIdentity() => new() { ExternalId = Guid.NewGuid() };
    }
}

namespace EPiServer.Data.Dynamic
{
    /// <summary>Objects that carry their own store identity.</summary>
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    public class DynamicDataStore
    {
        private readonly ConcurrentDictionary<Guid, string> _items = new();

        public IQueryable<T> Items<T>() =>
            _items.Values.Select(json => JsonSerializer.Deserialize<T>(json)!).ToList().AsQueryable();

        public Identity Save(object value)
        {
            // An object that does not implement IDynamicData fails this cast, while the CMS store
            // also saves plain objects.
            var data = (IDynamicData)value;
            data.Id ??= Identity.NewIdentity();
            _items[data.Id.ExternalId] = JsonSerializer.Serialize(value, value.GetType());
            return data.Id;
        }

        public void Delete(Identity id) => _items.TryRemove(id.ExternalId, out _);
    }

    public class DynamicDataStoreFactory
    {
        private readonly ConcurrentDictionary<Type, DynamicDataStore> _stores = new();

        public virtual DynamicDataStore? GetStore(Type type) => _stores.GetValueOrDefault(type);

        public virtual DynamicDataStore CreateStore(Type type) => _stores.GetOrAdd(type, _ => new DynamicDataStore());
    }
}

namespace EPiServer.Shell.Profile
{
    public class UserProfile
    {
        public string UserName { get; set; } = string.Empty;

        public Dictionary<string, object> Settings { get; set; } = new();
    }

    public interface IProfileRepository
    {
        UserProfile GetOrCreateProfile(string userName);

        void Save(UserProfile profile);
    }

    public class InMemoryProfileRepository : IProfileRepository
    {
        private readonly ConcurrentDictionary<string, Dictionary<string, object>> _settings = new();

        public UserProfile GetOrCreateProfile(string userName) => new()
        {
            UserName = userName,
            Settings = new Dictionary<string, object>(_settings.GetOrAdd(userName, _ => new()))
        };

        public void Save(UserProfile profile) => _settings[profile.UserName] = new Dictionary<string, object>(profile.Settings);
    }
}
