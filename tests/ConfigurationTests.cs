/*
 * Checks the plugin's admin configuration through the Shop host: install defaults, uninstall
 * cleanup, labels and override boxes, saving, access rights, invalid input and per-store values.
 * Each test builds a fresh Shop and installs the plugin as admin. It posts the full
 * ConfigurationForm with a few fields changed and reads values back from input ids with
 * Shop.Value. The store scope is chosen by posting storeId to /Admin/StoreScope and stays with
 * that admin client for its later requests.
 */
using System.Net;
using System.Text.RegularExpressions;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;

namespace PostfinanceCheckout.Tests;

public class ConfigurationTests
{
    [Fact]
    public async Task InstallSavesCurrencyAndAddsResources()
    {
        using var shop = new Shop();
        var page = await Shop.PageAsync(await (await shop.InstallAsync()).GetAsync(Shop.ConfigurePage));

        // Install stores CHF as the default currency, shown as the input's value.
        Assert.Equal("CHF", Shop.Value(page, "Currency"));
        Assert.Contains("<label for=\"ApplicationUserID\">Application User ID</label>", page);
    }

    [Fact]
    public async Task UninstallDeletesSettingsAndFieldResources()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();
        await Shop.PostAsync(admin, Shop.ConfigurePage, new(Shop.ConfigurationForm()) { ["SpaceID"] = "12345" });

        await Shop.PostAsync(admin, "/Admin/Uninstall", new() { ["systemName"] = "Payments.PostfinanceCheckout" });

        // Removes every setting stored under the plugin's settings prefix, not only the SpaceID
        // that was saved.
        Assert.DoesNotContain(shop.Table<Setting>(), s => s.Name.StartsWith("postfinancecheckoutpaymentsettings."));
        Assert.DoesNotContain(shop.Table<LocaleStringResource>(), r => r.ResourceName.Contains(".PostfinanceCheckout.Fields."));
    }

    [Fact]
    public async Task ConfigurePageLabelsEverySettingAndOffersOverridesOnlyInAStoreScope()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();
        var page = await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage));

        var labels = Regex.Matches(page, "<label for=\"[^\"]+\">([^<]*)</label>").Select(m => m.Groups[1].Value).ToList();
        // 15 labels match the 15 fields of ConfigurationForm, one per setting.
        Assert.Equal(15, labels.Count);
        // A label still holding a resource key means its resource text was not added.
        Assert.All(labels, label => Assert.DoesNotContain("Plugins.Payments", label));
        // In the all-stores scope, no override checkbox is rendered.
        Assert.DoesNotContain("_OverrideForStore", page);

        await Shop.PostAsync(admin, "/Admin/StoreScope", new() { ["storeId"] = "1" });
        page = await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage));
        // In store scope 1, each of the 15 settings gets its own override option.
        Assert.Equal(15, Regex.Matches(page, "override for this store").Count);
    }

    [Fact]
    public async Task SaveKeepsTheValuesAndSaysSo()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();

        var page = await Shop.PageAsync(await Shop.PostAsync(admin, Shop.ConfigurePage,
            new(Shop.ConfigurationForm()) { ["SpaceID"] = "12345", ["Visa"] = "5", ["Twint"] = "7" }));
        Assert.Contains("The plugin has been saved.", page);

        page = await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage));
        // Values saved in one request must come back on a fresh GET.
        Assert.Equal(["12345", "5", "7"], new[] { "SpaceID", "Visa", "Twint" }.Select(id => Shop.Value(page, id)));
    }

    [Fact]
    public async Task ShopperIsRefusedAndNothingIsSaved()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();
        var shopper = await shop.SignInAsync("shopper@example.com");

        var response = await Shop.PostAsync(shopper, Shop.ConfigurePage, new(Shop.ConfigurationForm()) { ["SpaceID"] = "999" });

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        // "0" is the install default, so the shopper's 999 was never saved.
        Assert.Equal("0", Shop.Value(await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage)), "SpaceID"));
    }

    [Fact]
    public async Task LettersInSpaceIdSaveNothing()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();

        // "abc" cannot be read as a number, so the whole post is rejected and Visa's 5 is lost as
        // well.
        await Shop.PostAsync(admin, Shop.ConfigurePage, new(Shop.ConfigurationForm()) { ["SpaceID"] = "abc", ["Visa"] = "5" });

        var page = await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage));
        Assert.Equal(["0", "0"], new[] { "SpaceID", "Visa" }.Select(id => Shop.Value(page, id)));
    }

    [Fact]
    public async Task StoreOverrideKeepsTheAllStoresValue()
    {
        using var shop = new Shop();
        var admin = await shop.InstallAsync();
        await Shop.PostAsync(admin, "/Admin/StoreScope", new() { ["storeId"] = "1" });

        // Saves EUR only for store 1, because the override flag is set.
        await Shop.PostAsync(admin, Shop.ConfigurePage, new(Shop.ConfigurationForm()) { ["Currency"] = "EUR", ["Currency_OverrideForStore"] = "true" });

        Assert.Equal("EUR", Shop.Value(await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage)), "Currency"));
        // storeId 0 returns to the all-stores scope, where the CHF from install must still hold.
        await Shop.PostAsync(admin, "/Admin/StoreScope", new() { ["storeId"] = "0" });
        Assert.Equal("CHF", Shop.Value(await Shop.PageAsync(await admin.GetAsync(Shop.ConfigurePage)), "Currency"));
    }
}
