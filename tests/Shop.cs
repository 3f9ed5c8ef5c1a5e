using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PostfinanceCheckout.Tests;

/// <summary>
/// The stand-in nopCommerce host with the plugin, fresh for each test
/// </summary>
public sealed class Shop : WebApplicationFactory<Nop.Web.Program>
{
    public const string ConfigurePage = "/Admin/PaymentPostfinanceCheckout/Configure";

    /// <summary>
    /// The configuration form as a browser posts it with nothing changed after install
    /// </summary>
    public static Dictionary<string, string> ConfigurationForm() => new()
    {
        ["SpaceID"] = "0", ["AuthenticationKey"] = "", ["ApplicationUserID"] = "", ["Americanexpress"] = "0", ["Mastercard"] = "0",
        ["Paypal"] = "0", ["Postfinancecard"] = "0", ["Postfinanceefinance"] = "0", ["Powerpay"] = "0", ["Twint"] = "0",
        ["Chinaunionpay"] = "0", ["Visa"] = "0", ["Currency"] = "CHF", ["Live"] = "false", ["PurchaseCode"] = ""
    };

    public IList<T> Table<T>() where T : Nop.Core.BaseEntity => Services.GetRequiredService<Repository<T>>().Table;

    public async Task<HttpClient> SignInAsync(string email)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        await PostAsync(client, "/login", new() { ["email"] = email });
        return client;
    }

    /// <summary>
    /// Signs the administrator in and installs the plugin
    /// </summary>
    public async Task<HttpClient> InstallAsync()
    {
        var admin = await SignInAsync("admin@example.com");
        await PostAsync(admin, "/Admin/Install", new() { ["systemName"] = "Payments.PostfinanceCheckout" });
        return admin;
    }

    public static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, Dictionary<string, string> form) =>
        client.PostAsync(url, new FormUrlEncodedContent(form));

    public static async Task<string> PageAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// The value of the input with the id
    /// </summary>
    public static string Value(string page, string id) => Regex.Match(page, $"id=\"{id}\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
}
