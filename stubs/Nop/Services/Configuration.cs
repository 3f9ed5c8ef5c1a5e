// Stand-in for nopCommerce's setting and localization services (Nop.Services.Configuration,
// Nop.Services.Localization), keeping settings and locale resources in memory.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        /// <summary>
        /// Loads the settings of a store: per property the store's value, else the all-stores value (store 0),
        /// else the property's default
        /// </summary>
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();

        /// <summary>
        /// Saves every property of the settings for a store
        /// </summary>
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();

        /// <summary>
        /// Saves one property for the store when it is overridden for it or the store is 0 (all stores),
        /// else removes the store's own value
        /// </summary>
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();

        /// <summary>
        /// Tells whether the store has its own value of the property
        /// </summary>
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new();

        /// <summary>
        /// Deletes the settings of every store
        /// </summary>
        Task DeleteSettingAsync<T>() where T : ISettings, new();

        Task ClearCacheAsync();
    }

    public class SettingService : ISettingService
    {
        private readonly Repository<Setting> _settings;

        public SettingService(Repository<Setting> settings)
        {
            _settings = settings;
        }

        private static string GetKey<T>(string propertyName) => $"{typeof(T).Name}.{propertyName}".ToLowerInvariant();

        private static PropertyInfo GetProperty<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            (PropertyInfo)((MemberExpression)keySelector.Body).Member;

        private Setting GetSetting(string key, int storeId) =>
            _settings.Table.FirstOrDefault(setting => setting.Name == key && setting.StoreId == storeId);

        private void SetSetting(string key, PropertyInfo property, object settings, int storeId)
        {
            var value = TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(settings));
            var setting = GetSetting(key, storeId);
            if (setting != null)
                setting.Value = value;
            else
                _settings.Insert(new Setting { Name = key, Value = value, StoreId = storeId });
        }

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var setting = GetSetting(GetKey<T>(property.Name), storeId) ?? GetSetting(GetKey<T>(property.Name), 0);
                if (setting != null)
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }
            return Task.FromResult(settings);
        }

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                SetSetting(GetKey<T>(property.Name), property, settings, storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            var property = GetProperty(keySelector);
            if (overrideForStore || storeId == 0)
                SetSetting(GetKey<T>(property.Name), property, settings, storeId);
            else if (GetSetting(GetKey<T>(property.Name), storeId) is Setting setting)
                _settings.Delete(setting);
            return Task.CompletedTask;
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new() =>
            Task.FromResult(GetSetting(GetKey<T>(GetProperty(keySelector).Name), storeId) != null);

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var setting in _settings.Table.Where(s => s.Name.StartsWith(GetKey<T>(""))))
                _settings.Delete(setting);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is cached here, so there is nothing to clear
        /// </summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);

        /// <summary>
        /// Gets a resource by its key (case-insensitive); a missing key gives the key
        /// </summary>
        Task<string> GetResourceAsync(string resourceKey);

        /// <summary>
        /// Deletes the resources whose key starts with the prefix
        /// </summary>
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly Repository<LocaleStringResource> _resources;

        public LocalizationService(Repository<LocaleStringResource> resources)
        {
            _resources = resources;
        }

        private LocaleStringResource GetLocaleStringResource(string resourceKey) =>
            _resources.Table.FirstOrDefault(r => string.Equals(r.ResourceName, resourceKey, StringComparison.OrdinalIgnoreCase));

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var (name, value) in resources)
            {
                var resource = GetLocaleStringResource(name);
                if (resource != null)
                    resource.ResourceValue = value;
                else
                    _resources.Insert(new LocaleStringResource { ResourceName = name, ResourceValue = value });
            }
            return Task.CompletedTask;
        }

        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(GetLocaleStringResource(resourceKey)?.ResourceValue ?? resourceKey);

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            foreach (var resource in _resources.Table.Where(r => r.ResourceName.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase)))
                _resources.Delete(resource);
            return Task.CompletedTask;
        }
    }
}
