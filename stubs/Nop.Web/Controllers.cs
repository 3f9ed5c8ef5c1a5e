// Stand-in for the nopCommerce web host's storefront and admin pages around the plugin: home page with the
// sign-in stand-in (e-mail only), the admin's plugin list, install, uninstall and store scope, the checkout, and the order
// pages with the payment retry.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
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
        // The plugin's InstallAsync or UninstallAsync runs at once in this request, whereas
        // nopCommerce only marks the plugin and runs it when the application restarts; a repeated
        // install or uninstall skips the call here but still sets the flag.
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

public class CheckoutController : Controller
{
    /// <summary>
    /// The store's flat shipping rate, tax included
    /// </summary>
    public const decimal ShippingRate = 7.00m;

    private readonly IReadOnlyList<PluginDescriptor> _plugins;
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;

    public CheckoutController(IReadOnlyList<PluginDescriptor> plugins, IWorkContext workContext, IOrderService orderService)
    {
        _plugins = plugins;
        _workContext = workContext;
        _orderService = orderService;
    }

    private IEnumerable<(PluginDescriptor Plugin, IPaymentMethod Method)> GetPaymentMethods() => _plugins.Where(p => p.Installed)
        .Select(p => (p, (IPaymentMethod)HttpContext.RequestServices.GetRequiredService(p.PluginType)));

    /// <summary>
    /// The checkout page: item quantities (one of each product to begin with), billing address and payment methods
    /// </summary>
    [HttpGet("checkout")]
    public async Task<IActionResult> Index([FromServices] Repository<Product> products)
    {
        // The cart holds one of every product instead of the customer's stored shopping cart,
        // which is what nopCommerce hands to the payment method.
        var cart = products.Table.Select(p => new ShoppingCartItem { ProductId = p.Id, Quantity = 1 }).ToList();
        var paymentMethods = new List<(PluginDescriptor, string, decimal, Type)>();
        foreach (var (plugin, method) in GetPaymentMethods())
            if (!await method.HidePaymentMethodAsync(cart))
                paymentMethods.Add((plugin, await method.GetPaymentMethodDescriptionAsync(), await method.GetAdditionalHandlingFeeAsync(cart), method.GetPublicViewComponent()));
        return View((await _workContext.GetCurrentCustomerAsync(), paymentMethods));
    }

    /// <summary>
    /// Places the order and has the payment method process it
    /// </summary>
    [HttpPost("checkout/confirm")]
    public async Task<IActionResult> Confirm(IFormCollection form, [FromServices] Repository<Product> products, [FromServices] Repository<Address> addresses,
        [FromServices] Repository<Order> orders, [FromServices] Repository<OrderItem> orderItems, [FromServices] IStoreContext storeContext)
    {
        var method = GetPaymentMethods().FirstOrDefault(m => m.Plugin.SystemName == form["paymentmethod"]).Method;
        var cart = products.Table.Select(p => new ShoppingCartItem { ProductId = p.Id, Quantity = int.TryParse(form[$"quantity{p.Id}"], out var q) ? q : 0 })
            .Where(item => item.Quantity > 0).ToList();
        if (method == null || cart.Count == 0 || await method.HidePaymentMethodAsync(cart))
            return BadRequest("Choose items and a payment method.");
        var warnings = await method.ValidatePaymentFormAsync(form);
        var result = warnings.Count == 0 ? await method.ProcessPaymentAsync(await method.GetPaymentInfoAsync(form)) : null;
        if (result?.Success != true)
            return BadRequest(string.Join("\n", result?.Errors ?? warnings));

        var address = new Address
        {
            FirstName = form["FirstName"], LastName = form["LastName"], Email = form["Email"], Company = form["Company"], City = form["City"],
            ZipPostalCode = form["ZipPostalCode"], PhoneNumber = form["PhoneNumber"], CountryId = int.TryParse(form["CountryId"], out var countryId) ? countryId : null
        };
        addresses.Insert(address);
        var items = cart.Select(item => (Product: products.GetById(item.ProductId), Item: new OrderItem { ProductId = item.ProductId, Quantity = item.Quantity })).ToList();
        foreach (var (product, item) in items)
        {
            item.PriceInclTax = product.Price * item.Quantity;
            item.PriceExclTax = Math.Round(item.PriceInclTax / (1 + product.TaxRate / 100), 2);
        }
        // Tax comes from each product's own rate and shipping from the flat ShippingRate, not from
        // nopCommerce's tax and shipping services.
        var order = new Order
        {
            StoreId = (await storeContext.GetCurrentStoreAsync()).Id, CustomerId = (await _workContext.GetCurrentCustomerAsync()).Id, BillingAddressId = address.Id,
            TaxRates = string.Concat(items.GroupBy(line => line.Product.TaxRate).Select(rate =>
                FormattableString.Invariant($"{rate.Key}:{rate.Sum(line => line.Item.PriceInclTax - line.Item.PriceExclTax)};"))),
            OrderShippingInclTax = ShippingRate, OrderTotal = items.Sum(line => line.Item.PriceInclTax) + ShippingRate,
            PaymentStatus = result.NewPaymentStatus, CreatedOnUtc = DateTime.UtcNow
        };
        orders.Insert(order);
        foreach (var (_, item) in items)
        {
            item.OrderId = order.Id;
            orderItems.Insert(item);
        }
        return await PostProcessPaymentAsync(method, order, "CheckoutCompleted");
    }

    /// <summary>
    /// Lets the payment method send the shopper on; where it does not, shows the order
    /// </summary>
    private async Task<IActionResult> PostProcessPaymentAsync(IPaymentMethod method, Order order, string routeName)
    {
        await method.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = order });
        // Only status 302 counts as a redirect by the payment method, whereas nopCommerce's
        // IsRequestBeingRedirected also counts 301.
        return Response.StatusCode == StatusCodes.Status302Found ? new EmptyResult() : RedirectToRoute(routeName, new { orderId = order.Id });
    }

    /// <summary>
    /// The payment method that can pay the order again, if it is unpaid and the method allows it
    /// </summary>
    private async Task<IPaymentMethod> GetRetryMethodAsync(Order order)
    {
        // The first installed payment method is asked, not the one named on the order as in
        // nopCommerce, whose check also needs the AllowRePostingPayments setting, a redirection
        // method and an order that is neither deleted nor cancelled.
        var method = GetPaymentMethods().FirstOrDefault().Method;
        return order.PaymentStatus == PaymentStatus.Pending && method != null && await method.CanRePostProcessPaymentAsync(order) ? method : null;
    }

    [HttpGet("checkout/completed/{orderId:int}", Name = "CheckoutCompleted")]
    public Task<IActionResult> Completed(int orderId) => Details(orderId);

    [HttpGet("orderdetails/{orderId:int}", Name = "OrderDetails")]
    public async Task<IActionResult> Details(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        return order == null ? NotFound() : View("Order", (order, await GetRetryMethodAsync(order) != null));
    }

    [HttpPost("orderdetails/{orderId:int}/repostpayment")]
    public async Task<IActionResult> RePostPayment(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null)
            return NotFound();
        var method = await GetRetryMethodAsync(order);
        return method == null ? RedirectToRoute("OrderDetails", new { orderId }) : await PostProcessPaymentAsync(method, order, "OrderDetails");
    }
}
