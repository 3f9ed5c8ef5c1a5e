/*
 * Admin configuration screens and customer return endpoints for the PostFinance Checkout payment
 * method. The two Configure actions work as a pair. The GET loads the plugin settings for the
 * active store scope into a ConfigurationModel. The POST writes the model back per store and then
 * reruns the GET to show the result. PostfinanceCheckoutReturn checks a SHA-1 reference built by
 * CalculateSha1 from the order id, the space id and the store URL cached in the constructor, then
 * asks the PostFinance Checkout transaction API whether the order can be marked paid.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.PostfinanceCheckout.Models;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Stores;
using System.Text;
using System.Security.Cryptography;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using PostFinanceCheckout.Service;
using PostFinanceCheckout.Model;
using Microsoft.AspNetCore.Mvc.Controllers;


#endregion

namespace Nop.Plugin.Payments.PostfinanceCheckout.Controllers;
public class PaymentPostfinanceCheckoutController : BasePaymentController
{
    #region Fields

    private readonly IWorkContext _workContext;
    private readonly ISettingService _settingService;
    private readonly IOrderService _orderService;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IPermissionService _permissionService;
    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly INotificationService _notificationService;
    private readonly IWebHelper _webHelper;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILogger _logger;
    /// <summary>
    /// Store location with its trailing slashes removed; it is the last part of the string hashed
    /// into the merchant reference that PostfinanceCheckoutReturn checks.
    /// </summary>
    private readonly string _storeUrl;


    #endregion

    #region Ctor

    /// <summary>
    /// The store location is resolved once, at construction; ASP.NET Core creates controllers per
    /// request by default, so it reflects the request being served.
    /// </summary>
    public PaymentPostfinanceCheckoutController(IWorkContext workContext,
        IStoreService storeService,
        ISettingService settingService,
        IPaymentService paymentService,
        IOrderService orderService,
        IOrderProcessingService orderProcessingService,
        IPermissionService permissionService,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IStoreContext storeContext,
        ILogger logger,
        INotificationService notificationService,
        IWebHelper webHelper,
        PaymentSettings paymentSettings,
        PostfinanceCheckoutPaymentSettings postfinanceCheckoutPaymentSettings,
        ShoppingCartSettings shoppingCartSettings)
    {
        _workContext = workContext;
        _settingService = settingService;
        _orderService = orderService;
        _orderProcessingService = orderProcessingService;
        _permissionService = permissionService;
        _localizationService = localizationService;
        _storeContext = storeContext;
        _notificationService = notificationService;
        _webHelper = webHelper;
        _genericAttributeService = genericAttributeService;
        _logger = logger;
        _storeUrl = _webHelper.GetStoreLocation();
        // TrimEnd removes every trailing slash, so a location that ends in "/" and one that does
        // not feed the same text into the hash.
        _storeUrl = _storeUrl.TrimEnd('/');
    }

    #endregion

    #region Methods


    #endregion

    #region Configuration

    /// <summary>
    /// Shows the settings for the active store scope. Scope 0 is the all-stores level, where the
    /// per-store override flags are left unset.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public async Task<IActionResult> Configure()
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Settings come back already resolved for this scope: with a store id, values stored for
        // that store win and the shared values fill the rest.
        var PostfinanceCheckoutPaymentSettings = await _settingService.LoadSettingAsync<PostfinanceCheckoutPaymentSettings>(storeScope);

        var model = new ConfigurationModel
        {
            SpaceID = PostfinanceCheckoutPaymentSettings.SpaceID,
            AuthenticationKey = PostfinanceCheckoutPaymentSettings.AuthenticationKey,
            ApplicationUserID = PostfinanceCheckoutPaymentSettings.ApplicationUserID,
            Americanexpress = PostfinanceCheckoutPaymentSettings.Americanexpress,
            Mastercard = PostfinanceCheckoutPaymentSettings.Mastercard,
            Paypal = PostfinanceCheckoutPaymentSettings.Paypal,
            Postfinancecard = PostfinanceCheckoutPaymentSettings.Postfinancecard,
            Powerpay = PostfinanceCheckoutPaymentSettings.Powerpay,
            Postfinanceefinance = PostfinanceCheckoutPaymentSettings.Postfinanceefinance,
            Twint = PostfinanceCheckoutPaymentSettings.Twint,
             Chinaunionpay= PostfinanceCheckoutPaymentSettings.Chinaunionpay,
            Visa = PostfinanceCheckoutPaymentSettings.Visa,
            Currency = PostfinanceCheckoutPaymentSettings.Currency,
            Live= PostfinanceCheckoutPaymentSettings.Live,
         

          
            PurchaseCode = PostfinanceCheckoutPaymentSettings.PurchaseCode,
            ActiveStoreScopeConfiguration = storeScope
        };

        // The override checkboxes only mean something when a concrete store is selected. Each flag
        // is true when that property has its own stored value for this store, so the view can show
        // which fields differ from the shared settings.
        if (storeScope > 0)
        {
            model.SpaceID_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.SpaceID, storeScope);
            model.AuthenticationKey_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.AuthenticationKey, storeScope);
            model.ApplicationUserID_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.ApplicationUserID, storeScope);
            model.Americanexpress_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Americanexpress, storeScope);
            model.Mastercard_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Mastercard, storeScope);
            model.Paypal_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Paypal, storeScope);
            model.Postfinancecard_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Postfinancecard, storeScope);
            model.Postfinanceefinance_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Postfinanceefinance, storeScope);
            model.Powerpay_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Powerpay, storeScope);
            model.Twint_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Twint, storeScope);
            model.Chinaunionpay_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Chinaunionpay, storeScope);
            model.Visa_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Visa, storeScope);
            model.Currency_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Currency, storeScope);
            model.Live_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.Live, storeScope);
         

            model.PurchaseCode_OverrideForStore = await _settingService.SettingExistsAsync(PostfinanceCheckoutPaymentSettings, x => x.PurchaseCode, storeScope);
        }

        return View("~/Plugins/Payments.PostfinanceCheckout/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Saves the posted settings. Besides the admin authorization, the action checks the specific
    /// right to manage payment methods.
    /// </summary>
    [HttpPost]
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
            return AccessDeniedView();

        // An invalid model is not saved. The GET action reloads and shows the settings currently
        // stored, not the values that were posted.
        if (!ModelState.IsValid)
            return await Configure();


        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Every property is copied onto the loaded settings object first, because each save call
        // below reads the value to store from this object through its property selector.
        var PostfinanceCheckoutPaymentSettings = await _settingService.LoadSettingAsync<PostfinanceCheckoutPaymentSettings>(storeScope);

        PostfinanceCheckoutPaymentSettings.SpaceID = model.SpaceID;
        PostfinanceCheckoutPaymentSettings.AuthenticationKey = model.AuthenticationKey;
        PostfinanceCheckoutPaymentSettings.ApplicationUserID = model.ApplicationUserID;
        PostfinanceCheckoutPaymentSettings.Americanexpress = model.Americanexpress;
        PostfinanceCheckoutPaymentSettings.Mastercard = model.Mastercard;
        PostfinanceCheckoutPaymentSettings.Paypal = model.Paypal;
        PostfinanceCheckoutPaymentSettings.Postfinancecard = model.Postfinancecard;
        PostfinanceCheckoutPaymentSettings.Powerpay = model.Powerpay;
        PostfinanceCheckoutPaymentSettings.Postfinanceefinance = model.Postfinanceefinance;
        PostfinanceCheckoutPaymentSettings.Twint = model.Twint;
        PostfinanceCheckoutPaymentSettings.Chinaunionpay = model.Chinaunionpay;
        PostfinanceCheckoutPaymentSettings.Visa = model.Visa;
        PostfinanceCheckoutPaymentSettings.Currency = model.Currency;
        PostfinanceCheckoutPaymentSettings.Live = model.Live;
        PostfinanceCheckoutPaymentSettings.PurchaseCode = model.PurchaseCode;


      



        // For each property, a value is saved for the store when its override box is ticked or the
        // scope is 0 (all stores). With a store scope and the box unticked, the store-specific
        // value is deleted so the shared value applies. The trailing false defers clearing the
        // cache.
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.SpaceID, model.SpaceID_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.AuthenticationKey, model.AuthenticationKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.ApplicationUserID, model.ApplicationUserID_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Americanexpress, model.Americanexpress_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Mastercard, model.Mastercard_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Paypal, model.Paypal_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Postfinancecard, model.Postfinancecard_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Postfinanceefinance, model.Postfinanceefinance_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Powerpay, model.Powerpay_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Twint, model.Twint_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Chinaunionpay, model.Chinaunionpay_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Visa, model.Visa_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Currency, model.Currency_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.Live, model.Live_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(PostfinanceCheckoutPaymentSettings, x => x.PurchaseCode, model.PurchaseCode_OverrideForStore, storeScope, false);

        // The cache is cleared once, after all fifteen saves, so later loads read the new values
        // instead of cached ones.
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Reloading through the GET action shows what was actually stored, including the store
        // override flags.
        return await Configure();
    }
    #endregion
    /// <summary>
    /// Landing point after payment. The query string carries orderID and mr. int.Parse throws if
    /// orderID is absent or not a whole number, so such a request ends in an exception rather than
    /// a redirect. Settings are loaded for the store serving this request.
    /// </summary>
    public async Task<IActionResult> PostfinanceCheckoutReturn(IFormCollection form)
    {
        int orderId = int.Parse(_webHelper.QueryString<string>("orderID"));
        string merchantReference = _webHelper.QueryString<string>("mr");
        var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
        var settings = await _settingService.LoadSettingAsync<PostfinanceCheckoutPaymentSettings>(storeId);

        // The reference is recomputed by joining the order id, the literal "renteno", the space id
        // and the store URL, in that order and with no separators. For example, order 42 in space
        // 7 hashes "42renteno7" followed by the store URL. The comparison is case-sensitive, and
        // Encoding.Default is UTF-8 on .NET Core and later. On a mismatch the payment check is
        // skipped, but the shopper is still redirected.
        if (CalculateSha1(orderId.ToString() + "renteno" + settings.SpaceID.ToString() + _storeUrl,Encoding.Default) == merchantReference)
        {
            // The transaction id is read from a generic attribute on the order, stored under
            // PostfinanceCheckoutPaymentProcessor.TransactionIdAttribute. It is looked up with the
            // store's application user id and authentication key.
            var order = await _orderService.GetOrderByIdAsync(orderId);
            try
            {
                //the order is paid only when PostFinance Checkout says that its transaction is
                var transaction = new TransactionService(new PostFinanceCheckout.Client.Configuration(settings.ApplicationUserID, settings.AuthenticationKey))
                    .Read(settings.SpaceID, await _genericAttributeService.GetAttributeAsync<long?>(order, PostfinanceCheckoutPaymentProcessor.TransactionIdAttribute));
                // Any other state leaves the order's payment status as it was. This action never
                // marks an order unpaid or cancels it.
                if (transaction.State is TransactionState.AUTHORIZED or TransactionState.COMPLETED or TransactionState.FULFILL)
                    await _orderProcessingService.MarkOrderAsPaidAsync(order);
            }
            catch (PostFinanceCheckout.Client.ApiException e)
            {
                // Only API errors are caught and logged. In that case the order stays unpaid and
                // the shopper still reaches the completed page. Other exceptions propagate out of
                // the action.
                await _logger.ErrorAsync("Error calling Postfinance Checkout: " + e.Message);
            }
        }
        // Every path through the action that gets this far redirects to the checkout-completed
        // page for the order, whether or not the hash matched and whether or not the order was
        // marked paid.
        return RedirectToRoute("CheckoutCompleted", new {orderId = orderId});
    }



    /// <summary>
    /// Hashes the bytes of text in the given encoding with SHA-1 and returns 40 uppercase hex
    /// characters. BitConverter produces pairs such as "3F-A0-…", and the dashes are then stripped.
    /// </summary>
    private static string CalculateSha1(string text, Encoding enc)
    {
        var buffer = enc.GetBytes(text);
        using var cryptoTransformSHA1 =
        new SHA1CryptoServiceProvider();
        return BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
    }
    /// <summary>
    /// Requests a single-item page of orders for the current store and customer and sends the
    /// shopper to the details of the first order returned. Which order that is depends on how
    /// SearchOrdersAsync sorts its results. When no order is found, the shopper goes to the home
    /// page.
    /// </summary>
    public async Task<ActionResult> CancelOrder()
    {
        var order = (await _orderService.SearchOrdersAsync((await _storeContext.GetCurrentStoreAsync()).Id, 0, (await _workContext.GetCurrentCustomerAsync()).Id,
            0, 0, 0, 0, null, pageSize: 1)).FirstOrDefault();
        if (order != null)
            return RedirectToRoute("OrderDetails", new { orderId = order.Id });

        return RedirectToRoute("HomePage");
    }
}
