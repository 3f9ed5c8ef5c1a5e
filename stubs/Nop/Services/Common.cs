// Stand-in for nopCommerce's look-up, logging, notification and permission services (Nop.Services),
// working on the entities kept in memory; the services that the plugin takes and never calls are empty.
using System.ComponentModel;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly Repository<Product> _products;

        public ProductService(Repository<Product> products)
        {
            _products = products;
        }

        public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(_products.GetById(productId));
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly Repository<Address> _addresses;

        public AddressService(Repository<Address> addresses)
        {
            _addresses = addresses;
        }

        public Task<Address> GetAddressByIdAsync(int addressId) => Task.FromResult(_addresses.GetById(addressId));
    }

    /// <summary>
    /// Values stored under a key for an entity
    /// </summary>
    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly Repository<GenericAttribute> _attributes;

        public GenericAttributeService(Repository<GenericAttribute> attributes)
        {
            _attributes = attributes;
        }

        private GenericAttribute GetGenericAttribute(BaseEntity entity, string key) =>
            _attributes.Table.FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == entity.GetType().Name && a.Key == key);

        public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key)
        {
            var attribute = GetGenericAttribute(entity, key);
            return Task.FromResult(attribute == null ? default : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }

        public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value)
        {
            var attribute = GetGenericAttribute(entity, key);
            // An empty converted value is still inserted or stored, whereas nopCommerce deletes
            // the attribute in that case and inserts none.
            if (attribute == null)
                _attributes.Insert(attribute = new GenericAttribute { EntityId = entity.Id, KeyGroup = entity.GetType().Name, Key = key });
            attribute.Value = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<Customer> GetCustomerByIdAsync(int customerId);
    }

    public class CustomerService : ICustomerService
    {
        private readonly Repository<Customer> _customers;

        public CustomerService(Repository<Customer> customers)
        {
            _customers = customers;
        }

        public Task<Customer> GetCustomerByEmailAsync(string email) => Task.FromResult(string.IsNullOrEmpty(email) ? null :
            _customers.Table.FirstOrDefault(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)));

        public Task<Customer> GetCustomerByIdAsync(int customerId) => Task.FromResult(_customers.GetById(customerId));
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByIdAsync(int countryId);
    }

    public class CountryService : ICountryService
    {
        private readonly Repository<Country> _countries;

        public CountryService(Repository<Country> countries)
        {
            _countries = countries;
        }

        public Task<Country> GetCountryByIdAsync(int countryId) => Task.FromResult(_countries.GetById(countryId));
    }

    public interface ICurrencyService
    {
    }

    public class CurrencyService : ICurrencyService
    {
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>
    /// Keeps the messages and prints them
    /// </summary>
    public class Logger : ILogger
    {
        private readonly Repository<Log> _logs;

        public Logger(Repository<Log> logs)
        {
            _logs = logs;
        }

        /// <summary>
        /// The exception is printed but not stored, whereas nopCommerce's logger keeps its text as
        /// the entry's full message and prints nothing.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null)
        {
            _logs.Insert(new Log { ShortMessage = message, CreatedOnUtc = DateTime.UtcNow });
            Console.Error.WriteLine($"Error: {message} {exception}");
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message);
    }

    /// <summary>
    /// Keeps the notifications of the request for the page to show
    /// </summary>
    public class NotificationService : INotificationService
    {
        public List<string> Messages { get; } = new();

        /// <summary>
        /// Messages last only for the request scope, whereas nopCommerce keeps notifications in
        /// TempData so that they survive a redirect.
        /// </summary>
        public void SuccessNotification(string message) => Messages.Add(message);
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string AccessAdminPanel = nameof(AccessAdminPanel);
        public const string ManagePaymentMethods = nameof(ManagePaymentMethods);
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>
    /// Grants every permission to administrators and none to anybody else
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext)
        {
            _workContext = workContext;
        }

        public async Task<bool> AuthorizeAsync(string permissionSystemName) => (await _workContext.GetCurrentCustomerAsync()).IsAdmin;
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
    }

    public class StoreService : IStoreService
    {
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
    }

    public class TaxService : ITaxService
    {
    }
}
