/*
 * Runs end-to-end checkout tests against the Shop host and a loopback payment server. That server
 * starts once, in PaymentServer's static constructor, and publishes its address through the
 * process-wide POSTFINANCECHECKOUT_BASEPATH variable. The helpers chain into one flow: ReadyAsync
 * installs, configures and signs in; ConfirmAsync places the order and returns where the shopper
 * is redirected; ChooseAsync pays or cancels on the payment server and follows the shopper back
 * into the shop; PaymentStatusAsync reads the status from the order page. Tests run serially
 * (Shop.cs disables parallelization), so one test can swap the variable and restore it.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Services.Payments;

namespace PostfinanceCheckout.Tests;

/// <summary>
/// The PostFinance Checkout service stand-in on loopback, which the setting POSTFINANCECHECKOUT_BASEPATH points at
/// </summary>
public static class PaymentServer
{
    /// <summary>
    /// Redirects are off so tests can read the Location header, which holds the address that sends
    /// the shopper back into the shop.
    /// </summary>
    public static readonly HttpClient Client = new(new HttpClientHandler { AllowAutoRedirect = false });

    /// <summary>
    /// Runs on first use of a PaymentServer member, which sets the variable before any shop is
    /// configured.
    /// </summary>
    static PaymentServer()
    {
        // Port 0 lets the operating system choose a free port, so the real address is known only
        // after start.
        var app = PostFinanceCheckout.Server.Program.Build(["--urls", "http://127.0.0.1:0"]);
        app.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("POSTFINANCECHECKOUT_BASEPATH", app.Urls.First() + "/api");
    }
}

public class CheckoutTests
{
    /// <summary>
    /// Fixed order form for ConfirmAsync; quantity1 of 2 shows up as the quantity on the chocolate
    /// line of the payment page.
    /// </summary>
    private static readonly Dictionary<string, string> OrderForm = new()
    {
        ["quantity1"] = "2", ["quantity2"] = "1", ["quantity3"] = "1", ["FirstName"] = "Anna", ["LastName"] = "Muster", ["Email"] = "shopper@example.com",
        ["City"] = "Bern", ["CountryId"] = "1", ["paymentmethod"] = "Payments.PostfinanceCheckout"
    };

    /// <summary>
    /// Installs and configures the plugin (three payment methods) and signs the shopper in
    /// </summary>
    private static async Task<HttpClient> ReadyAsync(Shop shop, Dictionary<string, string> settings = null)
    {
        // The discarded read only forces PaymentServer's static constructor, so the base path
        // exists before the plugin is configured.
        _ = PaymentServer.Client;
        var admin = await shop.InstallAsync();
        // Copies the default form, so the dictionary returned by ConfigurationForm is not changed,
        // and enables Mastercard, Twint and Visa with non-zero ids.
        var form = new Dictionary<string, string>(Shop.ConfigurationForm())
        {
            ["SpaceID"] = "12345", ["ApplicationUserID"] = "42", ["AuthenticationKey"] = "key", ["Mastercard"] = "3", ["Twint"] = "7", ["Visa"] = "5"
        };
        // Values given here replace the defaults; for example, an empty ApplicationUserID in the
        // refusal test. A null argument changes nothing.
        foreach (var (name, value) in settings ?? new())
            form[name] = value;
        await Shop.PostAsync(admin, Shop.ConfigurePage, form);
        return await shop.SignInAsync("shopper@example.com");
    }

    /// <summary>
    /// Confirms two products and gives the address the shopper is sent to
    /// </summary>
    private static async Task<string> ConfirmAsync(HttpClient shopper)
    {
        // A successful confirm answers 302; the Location is the payment page on the payment
        // server, or a shop page when the service call fails.
        var response = await Shop.PostAsync(shopper, "/checkout/confirm", OrderForm);
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        return response.Headers.Location.ToString();
    }

    /// <summary>
    /// Chooses Pay or Cancel on the payment page and follows the shopper back into the shop
    /// </summary>
    private static async Task<string> ChooseAsync(HttpClient shopper, string paymentPage, string choice)
    {
        // The payment server answers Pay or Cancel with a redirect back to the shop. Only
        // PathAndQuery is kept, so the shopper's in-memory client can follow it.
        var back = await PaymentServer.Client.PostAsync($"{paymentPage}/{choice}", null);
        // The shop's own redirect after the return is read, not followed, so the result is a path
        // such as /checkout/completed/1.
        return (await shopper.GetAsync(back.Headers.Location.PathAndQuery)).Headers.Location.ToString();
    }

    /// <summary>
    /// When the pattern finds nothing, Groups[1].Value is an empty string, so the assertion fails
    /// with an empty status.
    /// </summary>
    private static async Task<string> PaymentStatusAsync(HttpClient shopper, string orderPage) =>
        Regex.Match(await Shop.PageAsync(await shopper.GetAsync(orderPage)), "Payment status: (\\w+)").Groups[1].Value;

    [Fact]
    public async Task CheckoutListsThePluginWithItsPaymentMethods()
    {
        using var shop = new Shop();
        var page = await Shop.PageAsync(await (await ReadyAsync(shop)).GetAsync("/checkout"));

        Assert.Contains(">PostFinance Checkout</label>", page);
        Assert.All(new[] { "Mastercard", "TWINT", "Visa" }, name => Assert.Contains(name, page));
        // Paypal is left at "0" in the configuration form and must not be offered.
        Assert.DoesNotContain("PayPal", page);
    }

    [Fact]
    public async Task CheckoutShowsThePaymentInfo()
    {
        using var shop = new Shop();
        var page = await Shop.PageAsync(await (await ReadyAsync(shop)).GetAsync("/checkout"));

        Assert.Contains("<p>You will be redirected to Postfinance Checkout site to complete the order.</p>", page);
    }

    [Fact]
    public async Task ConfirmSendsTheShopperToAPaymentPageWithTheOrder()
    {
        using var shop = new Shop();
        var page = await (await PaymentServer.Client.GetAsync(await ConfirmAsync(await ReadyAsync(shop)))).Content.ReadAsStringAsync();

        // The amount column holds line totals: the two chocolate units together make 25.00.
        Assert.Matches("Swiss chocolate</td><td>CHOC-100</td><td>2</td><td>25.00</td><td>2.6</td>", page);
        Assert.Matches("Mountain cheese</td><td>CHEESE-200</td><td>1</td><td>24.90</td><td>2.6</td>", page);
        Assert.Matches("Pocket knife</td><td>KNIFE-300</td><td>1</td><td>59.00</td><td>8.1</td>", page);
        Assert.Matches("Shipping</td><td></td><td>1</td><td>7.00</td>", page);
        // 25.00 + 24.90 + 59.00 + 7.00 shipping = 115.90.
        Assert.Contains("Total: 115.90 CHF", page);
        Assert.Matches("Given name: [^<]*Anna</p>\\s*<p>Family name: [^<]*Muster</p>\\s*<p>Gender: FEMALE</p>\\s*<p>Country: CH</p>", page);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PayingMarksTheOrderPaid(bool spaceOfTheStore)
    {
        using var shop = new Shop();
        var shopper = await ReadyAsync(shop);
        // With true, the admin switches to store 1 and overrides SpaceID to 999 for that store;
        // paying must still mark the order paid.
        if (spaceOfTheStore)
        {
            var admin = await shop.SignInAsync("admin@example.com");
            await Shop.PostAsync(admin, "/Admin/StoreScope", new() { ["storeId"] = "1" });
            await Shop.PostAsync(admin, Shop.ConfigurePage, new(Shop.ConfigurationForm()) { ["SpaceID"] = "999", ["SpaceID_OverrideForStore"] = "true" });
        }

        var orderPage = await ChooseAsync(shopper, await ConfirmAsync(shopper), "pay");

        Assert.Equal("/checkout/completed/1", orderPage);
        Assert.Equal("Paid", await PaymentStatusAsync(shopper, orderPage));
    }

    [Theory]
    [InlineData("0123456789ABCDEF")]
    [InlineData(null)]
    public async Task WrongMerchantReferenceOrUnpaidTransactionLeavesTheOrderUnpaid(string merchantReference)
    {
        using var shop = new Shop();
        var shopper = await ReadyAsync(shop);
        await ConfirmAsync(shopper);
        //null: the order's own merchant reference, which anybody can make from the order id and the shop's values
        merchantReference ??= Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("1renteno12345http://localhost")));

        // Calls the return endpoint directly, without choosing Pay, so no payment has been made. A
        // random reference does not match, and the order's real reference finds an unpaid
        // transaction; both must leave the order Pending.
        var response = await shopper.GetAsync("/Plugins/PaymentPostfinanceCheckout/PostfinanceCheckoutReturn?orderId=1&mr=" + merchantReference);

        Assert.Equal("Pending", await PaymentStatusAsync(shopper, response.Headers.Location.ToString()));
    }

    [Fact]
    public async Task CancelShowsTheNewestOrderOrElseTheHomePage()
    {
        using var shop = new Shop();
        var shopper = await ReadyAsync(shop);
        // With no order yet, CancelOrder sends the shopper home.
        Assert.Equal("/", (await shopper.GetAsync("/Plugins/PaymentPostfinanceCheckout/CancelOrder")).Headers.Location.ToString());

        // Two confirms create orders 1 and 2; cancelling the second must show order 2, the newest.
        await ConfirmAsync(shopper);
        var orderPage = await ChooseAsync(shopper, await ConfirmAsync(shopper), "cancel");

        Assert.Equal("/orderdetails/2", orderPage);
        Assert.Equal("Pending", await PaymentStatusAsync(shopper, orderPage));
    }

    /// <summary>
    /// Case one leaves ApplicationUserID empty against the working server; case two points at port
    /// 1 on localhost, where no service answers.
    /// </summary>
    [Theory]
    [InlineData("", null)]
    [InlineData("42", "http://localhost:1/api")]
    public async Task RefusedOrUnreachableServiceIsLoggedAndTheOrderStaysUnpaid(string applicationUserId, string basePath)
    {
        using var shop = new Shop();
        var shopper = await ReadyAsync(shop, new() { ["ApplicationUserID"] = applicationUserId });
        var servicePath = Environment.GetEnvironmentVariable("POSTFINANCECHECKOUT_BASEPATH");
        // Null keeps the working server address; the old value is saved for the finally block.
        Environment.SetEnvironmentVariable("POSTFINANCECHECKOUT_BASEPATH", basePath ?? servicePath);
        try
        {
            // When the service fails, confirm goes straight to the completed page instead of a
            // payment page.
            var orderPage = await ConfirmAsync(shopper);

            Assert.Equal("/checkout/completed/1", orderPage);
            Assert.Equal("Pending", await PaymentStatusAsync(shopper, orderPage));
            Assert.Contains(shop.Table<Log>(), log => log.ShortMessage.StartsWith("Error calling Postfinance Checkout"));
        }
        finally
        {
            // Restored even on failure, because later tests in the process read the same variable.
            Environment.SetEnvironmentVariable("POSTFINANCECHECKOUT_BASEPATH", servicePath);
        }
    }

    [Fact]
    public async Task RetryIsOfferedOnlyAfterAMinute()
    {
        using var shop = new Shop();
        var shopper = await ReadyAsync(shop);
        await ConfirmAsync(shopper);
        Assert.DoesNotContain("Pay again", await Shop.PageAsync(await shopper.GetAsync("/orderdetails/1")));

        // Moves the order two minutes into the past, beyond the one-minute wait before "Pay again"
        // appears.
        shop.Table<Order>()[0].CreatedOnUtc -= TimeSpan.FromMinutes(2);

        Assert.Contains("Pay again", await Shop.PageAsync(await shopper.GetAsync("/orderdetails/1")));
        var response = await Shop.PostAsync(shopper, "/orderdetails/1/repostpayment", new());
        Assert.EndsWith("/pay/2", response.Headers.Location.ToString());
    }

    [Fact]
    public async Task CaptureRefundVoidAndRecurringPaymentsAreRefused()
    {
        using var shop = new Shop();
        using var scope = shop.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { Request = { Scheme = "http", Host = new("localhost") } };
        var method = scope.ServiceProvider.GetRequiredService<IPaymentMethod>();

        // Each unsupported operation answers with exactly one error message and no exception.
        Assert.Equal(["Capture method not supported"], (await method.CaptureAsync(new())).Errors);
        Assert.Equal(["Refund method not supported"], (await method.RefundAsync(new())).Errors);
        Assert.Equal(["Void method not supported"], (await method.VoidAsync(new())).Errors);
        Assert.Equal(["Recurring payment not supported"], (await method.ProcessRecurringPaymentAsync(new())).Errors);
        Assert.Equal(["Recurring payment not supported"], (await method.CancelRecurringPaymentAsync(new())).Errors);
        Assert.False(method.SupportCapture || method.SupportPartiallyRefund || method.SupportRefund || method.SupportVoid);
        Assert.Equal((RecurringPaymentType.NotSupported, PaymentMethodType.Redirection), (method.RecurringPaymentType, method.PaymentMethodType));
    }

    [Fact]
    public async Task LiveWithAWrongPurchaseCodeStillMarksTrial()
    {
        using var shop = new Shop();
        // Live mode with a purchase code that does not match.
        var shopper = await ReadyAsync(shop, new() { ["Live"] = "true", ["PurchaseCode"] = "0123456789ABCDEF" });

        var page = await Shop.PageAsync(await shopper.GetAsync("/checkout"));

        Assert.Contains("TWINT", page);
        // The test expects the methods not to appear as the joined "Mastercard - TWINT - Visa"
        // text in this case.
        Assert.DoesNotContain("Mastercard - TWINT - Visa", page);
    }
}
