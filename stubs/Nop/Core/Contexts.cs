// Stand-in for nopCommerce's request contexts and start-up contract (Nop.Core): the current customer
// from the customer cookie, the working language, the current store and the admin's store scope.
using System.ComponentModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Core
{
    public interface IWebHelper
    {
        /// <summary>
        /// Gets the request's scheme://host/ (with the path base)
        /// </summary>
        string GetStoreLocation();

        /// <summary>
        /// Gets a query string value by name (case-insensitive); default when absent
        /// </summary>
        T QueryString<T>(string name);
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task SetCurrentCustomerAsync(Customer customer);
        Task<Language> GetWorkingLanguageAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();

        /// <summary>
        /// Gets the store chosen in the admin area when there are two stores or more, else 0 (all stores)
        /// </summary>
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }

        public T QueryString<T>(string name)
        {
            string value = _httpContextAccessor.HttpContext.Request.Query[name];
            return string.IsNullOrEmpty(value) ? default : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }

    public class WorkContext : IWorkContext
    {
        public const string CustomerCookieName = ".Nop.Customer";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly Repository<Customer> _customers;
        private readonly Repository<Language> _languages;
        private Customer _cachedCustomer;

        public WorkContext(IHttpContextAccessor httpContextAccessor, Repository<Customer> customers, Repository<Language> languages)
        {
            _httpContextAccessor = httpContextAccessor;
            _customers = customers;
            _languages = languages;
        }

        /// <summary>
        /// Gets the customer named by the customer cookie, else a new guest
        /// </summary>
        public async Task<Customer> GetCurrentCustomerAsync()
        {
            if (_cachedCustomer != null)
                return _cachedCustomer;

            var cookie = _httpContextAccessor.HttpContext.Request.Cookies[CustomerCookieName];
            var customer = Guid.TryParse(cookie, out var guid) ? _customers.Table.FirstOrDefault(c => c.CustomerGuid == guid) : null;
            if (customer == null)
            {
                customer = new Customer { CustomerGuid = Guid.NewGuid() };
                _customers.Insert(customer);
            }
            await SetCurrentCustomerAsync(customer);
            return customer;
        }

        public Task SetCurrentCustomerAsync(Customer customer)
        {
            // The cookie is appended with default options, so it lasts for the browser session
            // only, whereas nopCommerce gives it an expiry and marks it HttpOnly.
            _httpContextAccessor.HttpContext.Response.Cookies.Append(CustomerCookieName, customer.CustomerGuid.ToString());
            _cachedCustomer = customer;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first stored language is always the working one, whereas nopCommerce chooses it by
        /// the customer and the store.
        /// </summary>
        public Task<Language> GetWorkingLanguageAsync() => Task.FromResult(_languages.Table.FirstOrDefault());
    }

    public class StoreContext : IStoreContext
    {
        public const string StoreScopeAttribute = "AdminAreaStoreScopeConfiguration";

        private readonly Repository<Store> _stores;
        private readonly IWorkContext _workContext;
        private readonly IGenericAttributeService _genericAttributeService;

        public StoreContext(Repository<Store> stores, IWorkContext workContext, IGenericAttributeService genericAttributeService)
        {
            _stores = stores;
            _workContext = workContext;
            _genericAttributeService = genericAttributeService;
        }

        /// <summary>
        /// The first store is always the current one, whereas nopCommerce matches the store to the
        /// request's host.
        /// </summary>
        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(_stores.Table.First());

        public async Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            if (_stores.Table.Count < 2)
                return 0;

            var storeId = await _genericAttributeService.GetAttributeAsync<int>(await _workContext.GetCurrentCustomerAsync(), StoreScopeAttribute);
            return _stores.GetById(storeId)?.Id ?? 0;
        }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Configures services and middleware at application start-up
    /// </summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }
}
