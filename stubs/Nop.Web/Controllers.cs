// Stand-in for the nopCommerce web host's storefront and admin pages around the plugin: home page with the
// sign-in stand-in (e-mail only), the admin's plugin list, install, uninstall and store scope, and the order pages.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web;

public class HomeController : Controller
{
    [HttpGet("", Name = "HomePage")]
    public async Task<IActionResult> Index([FromServices] IWorkContext workContext) => View(await workContext.GetCurrentCustomerAsync());

    /// <summary>
    /// Stands in for nopCommerce's sign-in: the e-mail alone names the customer
    /// </summary>
    [HttpPost("login")]
    public async Task<IActionResult> Login(string email, [FromServices] ICustomerService customerService, [FromServices] IWorkContext workContext)
    {
        var customer = await customerService.GetCustomerByEmailAsync(email);
        if (customer == null)
            return NotFound("No customer has this e-mail.");
        await workContext.SetCurrentCustomerAsync(customer);
        return RedirectToRoute("HomePage");
    }
}

[AuthorizeAdmin]
[Route("Admin")]
public class AdminController : Controller
{
    private readonly IReadOnlyList<PluginDescriptor> _plugins;

    public AdminController(IReadOnlyList<PluginDescriptor> plugins)
    {
        _plugins = plugins;
    }

    [HttpGet("")]
    public async Task<IActionResult> Index([FromServices] IStoreContext storeContext) =>
        View((_plugins, await storeContext.GetActiveStoreScopeConfigurationAsync()));

    [HttpPost("Install")]
    public Task<IActionResult> Install(string systemName) => SetInstalled(systemName, true);

    [HttpPost("Uninstall")]
    public Task<IActionResult> Uninstall(string systemName) => SetInstalled(systemName, false);

    private async Task<IActionResult> SetInstalled(string systemName, bool install)
    {
        var descriptor = _plugins.First(p => p.SystemName == systemName);
        var plugin = (IPaymentMethod)HttpContext.RequestServices.GetRequiredService(descriptor.PluginType);
        if (descriptor.Installed != install)
            await (install ? plugin.InstallAsync() : plugin.UninstallAsync());
        descriptor.Installed = install;
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Chooses the store whose settings the admin area edits (0: all stores)
    /// </summary>
    [HttpPost("StoreScope")]
    public async Task<IActionResult> StoreScope(int storeId, [FromServices] IWorkContext workContext, [FromServices] IGenericAttributeService genericAttributeService)
    {
        await genericAttributeService.SaveAttributeAsync(await workContext.GetCurrentCustomerAsync(), StoreContext.StoreScopeAttribute, storeId);
        return RedirectToAction(nameof(Index));
    }
}

public class OrderController : Controller
{
    private readonly IOrderService _orderService;

    public OrderController(IOrderService orderService)
    {
        _orderService = orderService;
    }

    [HttpGet("checkout/completed/{orderId:int}", Name = "CheckoutCompleted")]
    public Task<IActionResult> Completed(int orderId) => Details(orderId);

    [HttpGet("orderdetails/{orderId:int}", Name = "OrderDetails")]
    public async Task<IActionResult> Details(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        return order == null ? NotFound() : View("Order", order);
    }
}
