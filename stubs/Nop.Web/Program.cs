// Stand-in for the nopCommerce web host (Nop.Web): registers the nopCommerce services, seeds a small shop,
// loads the plugins from Plugins/*/plugin.json as nopCommerce does and maps the routes around them.
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

/// <summary>
/// A plugin as its plugin.json describes it, with the type that implements it and whether it is installed
/// </summary>
public record PluginDescriptor(string Group, string FriendlyName, string SystemName, string Version, string Author, string FileName)
{
    public Type PluginType { get; set; }
    public bool Installed { get; set; }
}

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var services = builder.Services;
        var mvc = services.AddControllersWithViews().AddRazorRuntimeCompilation();
        services.AddHttpContextAccessor();
        services.AddSingleton(typeof(Repository<>));
        services.AddSingleton<ISettingService, SettingService>();
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddOptions<MvcOptions>().Configure<ILocalizationService>((options, localizationService) =>
            options.ModelMetadataDetailsProviders.Add(new NopMetadataProvider(localizationService)));
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<IWorkContext, WorkContext>();
        services.AddScoped<IStoreContext, StoreContext>();
        services.AddScoped<IGenericAttributeService, GenericAttributeService>();
        services.AddScoped<IAddressService, AddressService>();
        services.AddScoped<ICountryService, CountryService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IOrderProcessingService, OrderProcessingService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<Nop.Services.Logging.ILogger, Nop.Services.Logging.Logger>();
        services.AddScoped<NotificationService>();
        services.AddScoped<INotificationService>(provider => provider.GetRequiredService<NotificationService>());
        services.AddScoped<ICheckoutAttributeParser, CheckoutAttributeParser>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
        services.AddScoped<ITaxService, TaxService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<IPaymentService, PaymentService>();

        //plugins: their assembly named in plugin.json, their controllers, views and components, payment methods
        var plugins = new List<PluginDescriptor>();
        var assemblies = new List<Assembly> { typeof(ISettings).Assembly };
        foreach (var file in Directory.GetFiles(Path.Combine(builder.Environment.ContentRootPath, "Plugins"), "plugin.json", SearchOption.AllDirectories))
        {
            // Every plugin.json found is loaded and starts uninstalled on each run, whereas
            // nopCommerce remembers across restarts which plugins are installed.
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
            var assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(file), descriptor.FileName));
            mvc.PartManager.ApplicationParts.Add(new AssemblyPart(assembly));
            // Only the first concrete IPaymentMethod in the assembly becomes the plugin type, and
            // an assembly without one throws here; nopCommerce takes the plugin's IPlugin
            // implementation, whatever its kind.
            descriptor.PluginType = assembly.GetTypes().First(type => typeof(IPaymentMethod).IsAssignableFrom(type) && !type.IsAbstract);
            services.AddScoped(descriptor.PluginType);
            services.AddScoped(typeof(IPaymentMethod), provider => provider.GetRequiredService(descriptor.PluginType));
            plugins.Add(descriptor);
            assemblies.Add(assembly);
        }
        services.AddSingleton<IReadOnlyList<PluginDescriptor>>(plugins);

        //settings, loaded for the current store as nopCommerce registers every ISettings
        var loadSetting = typeof(Program).GetMethod(nameof(LoadSetting), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(ISettings).IsAssignableFrom(t) && t.IsClass))
            services.AddScoped(type, provider => loadSetting.MakeGenericMethod(type).Invoke(null, [provider]));

        var startups = Instances<INopStartup>(assemblies).OrderBy(startup => startup.Order).ToList();
        foreach (var startup in startups)
            startup.ConfigureServices(services, builder.Configuration);

        var app = builder.Build();
        Seed(app.Services);
        app.UseRouting();
        foreach (var startup in startups)
            startup.Configure(app);
        foreach (var routeProvider in Instances<IRouteProvider>(assemblies).OrderByDescending(provider => provider.Priority))
            routeProvider.RegisterRoutes(app);
        app.MapControllers();
        app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action=Index}/{id?}");
        app.Run();
    }

    private static IEnumerable<T> Instances<T>(IEnumerable<Assembly> assemblies) =>
        assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .Select(t => (T)Activator.CreateInstance(t));

    private static T LoadSetting<T>(IServiceProvider provider) where T : ISettings, new() =>
        provider.GetRequiredService<ISettingService>()
            .LoadSettingAsync<T>(provider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id).Result;

    /// <summary>
    /// Seeds two stores, a language, countries, products, an administrator and a registered shopper
    /// </summary>
    private static void Seed(IServiceProvider provider)
    {
        void Insert<T>(params T[] entities) where T : BaseEntity
        {
            foreach (var entity in entities)
                provider.GetRequiredService<Repository<T>>().Insert(entity);
        }

        Insert(new Store { Name = "Main store" }, new Store { Name = "Second store" });
        Insert(new Language { LanguageCulture = "de-CH" });
        Insert(new Country { Name = "Switzerland", TwoLetterIsoCode = "CH" }, new Country { Name = "Germany", TwoLetterIsoCode = "DE" },
            new Country { Name = "Austria", TwoLetterIsoCode = "AT" });
        Insert(new Product { Name = "Swiss chocolate", Sku = "CHOC-100", Price = 12.50m, TaxRate = 2.6m },
            new Product { Name = "Mountain cheese", Sku = "CHEESE-200", Price = 24.90m, TaxRate = 2.6m },
            new Product { Name = "Pocket knife", Sku = "KNIFE-300", Price = 59.00m, TaxRate = 8.1m });
        Insert(new Customer { CustomerGuid = Guid.NewGuid(), Email = "admin@example.com", IsAdmin = true },
            new Customer { CustomerGuid = Guid.NewGuid(), Email = "shopper@example.com", Gender = "F" });
        provider.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Plugins.Saved"] = "The plugin has been saved."
        });
    }
}
