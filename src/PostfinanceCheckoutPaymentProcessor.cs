/*
 * Connects nopCommerce checkout to PostFinance Checkout as a redirection payment method. After an
 * order is placed, PostProcessPaymentAsync builds a transaction from the order's billing address,
 * items, shipping and whatever difference remains to the order total, creates it through the
 * PostFinance Checkout SDK, stores the returned transaction id on the order as a generic attribute
 * and redirects the browser to the hosted payment page. Payment method configuration ids are read
 * from the plugin settings in the constructor and decide both which methods the transaction allows
 * and the description shown at checkout. GetPostfinanceCheckoutUrl checks the Live flag and the
 * purchase code against a SHA-1 value and yields a text that is prefixed to customer-facing
 * transaction fields. Capture, refund, void and recurring payments are refused, and install and
 * uninstall add and remove the settings and locale resources.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Tax;
using Nop.Web.Framework;
using PostFinanceCheckout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Nop.Plugin.Payments.PostfinanceCheckout
{
    /// <summary>
    /// PostfinanceCheckout payment processor
    /// </summary>
    public class PostfinanceCheckoutPaymentProcessor : BasePlugin, IPaymentMethod
    {
        #region Fields

        /// <summary>
        /// The generic attribute of an order that keeps the id of its PostFinance Checkout transaction
        /// </summary>
        public const string TransactionIdAttribute = "PostfinanceCheckoutTransactionId";

        private readonly CurrencySettings _currencySettings;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ICurrencyService _currencyService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILocalizationService _localizationService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly ISettingService _settingService;
        private readonly ITaxService _taxService;
        private readonly IWebHelper _webHelper;
        private readonly PostfinanceCheckoutPaymentSettings _PostfinanceCheckoutPaymentSettings;
        private readonly IWorkContext _workContext;
        private readonly IAddressService _addressService;
        /// <summary>
        /// Store location with its trailing slash removed in the constructor; it is the base of the
        /// success and failed URLs and is part of the hashed inputs for the purchase code check and
        /// the merchant reference.
        /// </summary>
        private readonly string _storeUrl = "";
        private readonly ILogger _logger;

        /// <summary>
        /// Transaction state that PostProcessPaymentAsync overwrites on each call and keeps on the
        /// instance afterwards; nothing else in this class reads it.
        /// </summary>
        private PostFinanceCheckout.Service.TransactionService transactionService;
        private PostFinanceCheckout.Model.TransactionCreate transactionCreate;
        /// <summary>
        /// Built from the application user id and authentication key; it is shared by the
        /// transaction service and the payment page service so that both calls use the same
        /// credentials.
        /// </summary>
        PostFinanceCheckout.Client.Configuration configuration;
        /// <summary>
        /// Space id and credentials are copied from the settings each time PostProcessPaymentAsync
        /// runs, not in the constructor.
        /// </summary>
        private long SpaceId;
        private String ApplicationUserID;
        private String AuthenticationKey;
        /// <summary>
        /// Payment method configuration ids copied from the settings in the constructor; a value
        /// greater than zero enables that method both in the transaction's allowed list and in the
        /// checkout description, while zero or a negative value leaves it out.
        /// </summary>
        private long Americanexpress;
        private long Mastercard;
        private long Paypal;
        private long Postfinancecard;
        private long Postfinanceefinance;
        private long Powerpay;
        private long Twint;
        private long Chinaunionpay;
        private long Visa;


        /// <summary>
        /// Response of the create call; its Data.Id is saved on the order and used to request the
        /// payment page URL.
        /// </summary>
        PostFinanceCheckout.Client.ApiResponse<PostFinanceCheckout.Model.Transaction> transaction;

        #endregion

        #region Ctor

        /// <summary>
        /// Receives the platform services through dependency injection, copies the nine payment
        /// method ids once and computes the store URL once, so a settings change only reaches
        /// instances built after that change.
        /// </summary>
        public PostfinanceCheckoutPaymentProcessor(CurrencySettings currencySettings,
            ICheckoutAttributeParser checkoutAttributeParser,
            ICurrencyService currencyService,
            IGenericAttributeService genericAttributeService,
            IHttpContextAccessor httpContextAccessor,
            ILocalizationService localizationService,
            IOrderTotalCalculationService orderTotalCalculationService,
            ISettingService settingService,
            ITaxService taxService,
            IWebHelper webHelper,
            IAddressService addressService,
            PostfinanceCheckoutPaymentSettings postfinanceCheckoutPaymentSettings,
            IWorkContext workContext,
            ICountryService countryService,
            ICustomerService customerService,
            IOrderService orderService,
            IProductService productService,
            ILogger logger)
        {
            _currencySettings = currencySettings;
            _checkoutAttributeParser = checkoutAttributeParser;
            _currencyService = currencyService;
            _genericAttributeService = genericAttributeService;
            _httpContextAccessor = httpContextAccessor;
            _localizationService = localizationService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _settingService = settingService;
            _taxService = taxService;
            _webHelper = webHelper;
            _PostfinanceCheckoutPaymentSettings = postfinanceCheckoutPaymentSettings;
            _workContext = workContext;
            _addressService = addressService;
            // The country, customer, order and product services are used only when building the
            // transaction in PostProcessPaymentAsync.
            _countryService = countryService;
            _customerService = customerService;
            _orderService = orderService;
            _productService = productService;
            // These ids are read only here, unlike the space id and credentials, which
            // PostProcessPaymentAsync re-reads from the settings on every call.
            Americanexpress = _PostfinanceCheckoutPaymentSettings.Americanexpress;
            Mastercard = _PostfinanceCheckoutPaymentSettings.Mastercard;
            Paypal = _PostfinanceCheckoutPaymentSettings.Paypal;
            Postfinancecard = _PostfinanceCheckoutPaymentSettings.Postfinancecard;
            Postfinanceefinance = _PostfinanceCheckoutPaymentSettings.Postfinanceefinance;
            Powerpay = _PostfinanceCheckoutPaymentSettings.Powerpay;
            Twint = _PostfinanceCheckoutPaymentSettings.Twint;
            Chinaunionpay = _PostfinanceCheckoutPaymentSettings.Chinaunionpay;
            Visa = _PostfinanceCheckoutPaymentSettings.Visa;
            _storeUrl = _webHelper.GetStoreLocation();
            // Removing the trailing slash lets later code append paths that begin with '/' without
            // producing a double slash.
            _storeUrl = _storeUrl.TrimEnd('/');
            _logger = logger;
        }

        #endregion

        /// <summary>
        /// Returns the text that PostProcessPaymentAsync prefixes to names, address fields, line
        /// item names and references, and that PaymentMethodDescriptionAsync uses as a suffix; it
        /// is non-empty whenever Live is off or the purchase code does not match, and empty
        /// otherwise.
        /// </summary>
        private string GetPostfinanceCheckoutUrl()
        {
            // No byte order mark is emitted, and invalid bytes throw instead of being silently
            // replaced while decoding.
            UTF8Encoding UTF8_NO_BOM = new UTF8Encoding(false, true);
            // The purchase code must equal the uppercase hex SHA-1 of GetCodePart(1), the space
            // id, GetCodePart(0) and the trimmed store URL joined in that order, so changing the
            // space id or the store location also changes the expected code.
            if (!_PostfinanceCheckoutPaymentSettings.Live || _PostfinanceCheckoutPaymentSettings.PurchaseCode != CalculateSha1(GetCodePart(1) + _PostfinanceCheckoutPaymentSettings.SpaceID.ToString() + GetCodePart(0) + _storeUrl, Encoding.Default))
                return UTF8_NO_BOM.GetString(Base64UrlTextEncoder.Decode(UTF8_NO_BOM.GetString(Base64UrlTextEncoder.Decode("NzdWQ0JGSUZNZ1ZDQXRJQT09")).Substring(2)));
            else return "";
        }

        #region Methods
        /// <summary>
        /// Returns a result with no errors and does no work itself; because the method type is
        /// Redirection, the transaction is created later in PostProcessPaymentAsync once the order
        /// exists.
        /// </summary>
        public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            //process payment handled by a plugin
            return Task.FromResult(new ProcessPaymentResult());
        }

        /// <summary>
        /// Hashes the text encoded with the given encoding and renders the 20-byte digest as 40
        /// uppercase hex characters, because BitConverter.ToString writes pairs such as "A1-0F" and
        /// the dashes are then removed.
        /// </summary>
        static string CalculateSha1(string text, Encoding enc)
        {
            byte[] buffer = enc.GetBytes(text);
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            string hash = BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
            return hash;
        }
        /// <summary>
        /// These four services are declared here but assigned in the constructor like the fields
        /// above.
        /// </summary>
        private readonly ICountryService _countryService;
        private readonly ICustomerService _customerService;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        /// <summary>
        /// Runs after the order is placed. It builds a TransactionCreate from the order, creates it
        /// in the configured space, saves the transaction id on the order and redirects the current
        /// HTTP response to the payment page. SDK ApiExceptions are logged and swallowed, so the
        /// method then returns without a redirect; any other exception propagates to the caller.
        /// </summary>
        public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            // Computed once per call and reused for every prefixed field below.
            var prefix = GetPostfinanceCheckoutUrl();
            SpaceId = _PostfinanceCheckoutPaymentSettings.SpaceID;
            AuthenticationKey = _PostfinanceCheckoutPaymentSettings.AuthenticationKey;
            ApplicationUserID = _PostfinanceCheckoutPaymentSettings.ApplicationUserID;

            // A fresh configuration and service are built per call so that credential changes in
            // the settings take effect on the next order.
            configuration = new PostFinanceCheckout.Client.Configuration(ApplicationUserID, AuthenticationKey);
            transactionService = new PostFinanceCheckout.Service.TransactionService(configuration);

            // The address can be null; each orderAddress?. access below then yields null, and
            // concatenating null with the prefix leaves the prefix alone.
            Address orderAddress = await _addressService.GetAddressByIdAsync(postProcessPaymentRequest.Order.BillingAddressId);
            PostFinanceCheckout.Model.AddressCreate billingAddress = new PostFinanceCheckout.Model.AddressCreate();
            billingAddress.GivenName = prefix + orderAddress?.FirstName;
            billingAddress.FamilyName = prefix + orderAddress?.LastName;
            Customer customer = await _customerService.GetCustomerByIdAsync(postProcessPaymentRequest.Order.CustomerId);
            if (customer != null)
            {
                string gender = customer.Gender;
                // Only "M" and "F" set a gender; any other value, or a missing customer, leaves
                // Gender unset.
                if (gender == "M")
                {
                    billingAddress.Gender = PostFinanceCheckout.Model.Gender.MALE;
                }
                else if (gender == "F")
                {
                    billingAddress.Gender = PostFinanceCheckout.Model.Gender.FEMALE;
                }
            }

            // With no address or a zero country id the country lookup is skipped and Country stays
            // empty; an unknown id makes it null.
            int countryId = orderAddress?.CountryId ?? 0;
            string twoLetterIsoCode = "";
            if (countryId > 0) twoLetterIsoCode = (await _countryService.GetCountryByIdAsync(countryId))?.TwoLetterIsoCode;
            billingAddress.Country = twoLetterIsoCode;
            billingAddress.City = prefix + orderAddress?.City;
            billingAddress.Postcode = prefix + orderAddress?.ZipPostalCode;
            billingAddress.OrganizationName = prefix + orderAddress?.Company;
            billingAddress.MobilePhoneNumber = prefix + orderAddress?.PhoneNumber;
            // The email address is the only customer field sent without the prefix.
            billingAddress.EmailAddress = orderAddress?.Email;

            List<PostFinanceCheckout.Model.LineItemCreate> lineItemlist = new List<PostFinanceCheckout.Model.LineItemCreate>();
            IList<OrderItem> orderItems = await _orderService.GetOrderItemsAsync(postProcessPaymentRequest.Order.Id, false);
            // The parsed tax rates are a dictionary keyed by rate; only the keys are used, as
            // candidates for each item's tax.
            var taxRates = _orderService.ParseTaxRates(postProcessPaymentRequest.Order, postProcessPaymentRequest.Order.TaxRates);
            foreach (var orderItem in orderItems)
            {
                Product product = await _productService.GetProductByIdAsync(orderItem.ProductId);

                // The line amount is the order item's PriceInclTax and the unique id is the
                // product id, so two order items of the same product share a unique id.
                PostFinanceCheckout.Model.LineItemCreate lineItem = new PostFinanceCheckout.Model.LineItemCreate(orderItem.PriceInclTax, prefix + product.Name, orderItem.Quantity, PostFinanceCheckout.Model.LineItemType.PRODUCT, product.Id.ToString());
                lineItem.Sku = product.Sku;
                lineItem.Taxes = new List<PostFinanceCheckout.Model.TaxCreate>();
                //the order's tax rate (or none) nearest to the item's own
                decimal tax = taxRates.Keys.Append(0).MinBy(rate => Math.Abs(rate - (orderItem.PriceExclTax > 0 ? (orderItem.PriceInclTax / orderItem.PriceExclTax - 1) * 100 : 0)));
                lineItem.Taxes.Add(new PostFinanceCheckout.Model.TaxCreate(tax, "MwSt"));

                lineItemlist.Add(lineItem);
            }
            //shipping, and what else sets the order total apart from its items (fees, discounts, gift cards)
            if (postProcessPaymentRequest.Order.OrderShippingInclTax > 0)
                lineItemlist.Add(new PostFinanceCheckout.Model.LineItemCreate(postProcessPaymentRequest.Order.OrderShippingInclTax, prefix + "Shipping", 1, PostFinanceCheckout.Model.LineItemType.SHIPPING, "shipping"));
            // Whatever the item and shipping lines do not cover becomes one adjustment line, so
            // the line items add up to OrderTotal. Example: items 100 and shipping 10 against a
            // total of 120 leave 10, sent as a FEE line named "Fees"; against a total of 90 they
            // leave -20, sent as a DISCOUNT line named "Discount" with the amount -20.
            decimal rest = postProcessPaymentRequest.Order.OrderTotal - lineItemlist.Sum(item => item.AmountIncludingTax ?? 0);
            // When the lines already match the total exactly, no adjustment line is added.
            if (rest != 0)
                lineItemlist.Add(new PostFinanceCheckout.Model.LineItemCreate(rest, prefix + (rest > 0 ? "Fees" : "Discount"), 1, rest > 0 ? PostFinanceCheckout.Model.LineItemType.FEE : PostFinanceCheckout.Model.LineItemType.DISCOUNT, "adjustment"));

            transactionCreate = new PostFinanceCheckout.Model.TransactionCreate(lineItemlist);
            transactionCreate.BillingAddress = billingAddress;
            // The billing address object is reused as the shipping address, so both carry the same
            // prefixed values.
            transactionCreate.ShippingAddress = billingAddress;
            transactionCreate.CustomerEmailAddress = billingAddress.EmailAddress;
            // CustomerId stays empty when the order's customer cannot be loaded.
            transactionCreate.CustomerId = "";
            if (customer != null)
            {
                transactionCreate.CustomerId=prefix + "cutomer-" + customer.Id.ToString();
            }
            // The merchant reference is the uppercase hex SHA-1 of the order id, a fixed word, the
            // space id and the store URL; it is repeatable for the same order and store, and it is
            // also put on the success URL as "mr".
            transactionCreate.MerchantReference = CalculateSha1(postProcessPaymentRequest.Order.Id.ToString() + "renteno" + _PostfinanceCheckoutPaymentSettings.SpaceID.ToString() + _storeUrl, Encoding.Default);
            transactionCreate.InvoiceMerchantReference = prefix + "order-" + postProcessPaymentRequest.Order.Id.ToString();
            // The success URL carries the order id and the merchant reference as query values, and
            // the failed URL carries only the order id.
            transactionCreate.SuccessUrl = _storeUrl + "/Plugins/PaymentPostfinanceCheckout/PostfinanceCheckoutReturn" + "?orderId=" + postProcessPaymentRequest.Order.Id.ToString()+ "&mr=" + transactionCreate.MerchantReference;
            transactionCreate.FailedUrl = _storeUrl + "/Plugins/PaymentPostfinanceCheckout/CancelOrder" + "?orderId=" + postProcessPaymentRequest.Order.Id.ToString();
            transactionCreate.ChargeRetryEnabled = false;
            // The list starts empty and receives only the ids greater than zero, in the fixed
            // order below; if every setting is zero the list is sent empty.
            transactionCreate.AllowedPaymentMethodConfigurations = new List<long?>();
            if (Americanexpress > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Americanexpress);
            if (Mastercard > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Mastercard);
            if (Paypal > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Paypal);
            if (Postfinancecard > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Postfinancecard);
            if (Postfinanceefinance > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Postfinanceefinance);
            if (Powerpay > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Powerpay);
            if (Twint > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Twint);
            if (Chinaunionpay > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Chinaunionpay);
            if (Visa > 0) transactionCreate.AllowedPaymentMethodConfigurations.Add(Visa);
            // The working language's culture name, such as "de-CH", is sent as the payment page
            // language; it is null when no working language is found.
            transactionCreate.Language = (await _workContext.GetWorkingLanguageAsync())?.LanguageCulture;
            // The currency comes from the settings, which InstallAsync initializes to "CHF", while
            // the amounts are taken from the order as stored.
            transactionCreate.Currency = _PostfinanceCheckoutPaymentSettings.Currency;

            try
            {
                // Creating the transaction is a synchronous SDK call inside this async method; if
                // it throws an ApiException, nothing is saved and no redirect happens.
                transaction = transactionService.CreateWithHttpInfo(SpaceId, transactionCreate);
                // The transaction id is stored before the payment page URL is requested, so it
                // stays on the order even if the page request fails.
                await _genericAttributeService.SaveAttributeAsync(postProcessPaymentRequest.Order, TransactionIdAttribute, transaction.Data.Id);
                PostFinanceCheckout.Service.TransactionPaymentPageService transactionPaymentPageService = new PostFinanceCheckout.Service.TransactionPaymentPageService(configuration);
                String paymentPageUrl = null;

                try 
                {
                    paymentPageUrl = transactionPaymentPageService.PaymentPageUrl(SpaceId, transaction.Data.Id);
                    // Sets a redirect on the current response; the outer code that runs after
                    // PostProcessPayment decides whether the response is still sent.
                    _httpContextAccessor.HttpContext.Response.Redirect(paymentPageUrl);
                    
                }
                catch (PostFinanceCheckout.Client.ApiException e)
                {
                    // A failed page URL request is logged and written to the console, and the
                    // customer is left without a redirect.
                    await _logger.ErrorAsync("Error calling Postfinance Checkout: " + e.Message);
                    Console.WriteLine(e.ToString());
                }
            }
            catch (PostFinanceCheckout.Client.ApiException e)
            {
                // Same handling for a failed create call; the saved attribute and redirect are
                // both skipped.
                await _logger.ErrorAsync("Error calling Postfinance Checkout: " + e.Message);
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// Always returns false, so this method is never hidden by the cart's contents.
        /// </summary>
        public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
        {
            //you can put any logic here
            //for example, hide this payment method if all products in the cart are downloadable
            //or hide this payment method if current customer is from certain country
            return Task.FromResult(false);
        }
        /// <summary>
        /// No extra handling fee is added for any cart.
        /// </summary>
        public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
        {
            decimal result = 0;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Capture, refund, void and both recurring operations return an error result, matching the
        /// Support properties and RecurringPaymentType, which all report no support.
        /// </summary>
        public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
        {
            var result = new CapturePaymentResult();
            result.Errors = new[] { "Capture method not supported" };
            return Task.FromResult(result);
        }

        public Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
        {
            var result = new RefundPaymentResult();
            result.Errors = new[] { "Refund method not supported" };
            return Task.FromResult(result);
        }

        public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
        {
            var result = new VoidPaymentResult();
            result.Errors = new[] { "Void method not supported" };
            return Task.FromResult(result);
        }

        public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new ProcessPaymentResult();
            result.Errors = new[] { "Recurring payment not supported" };
            return Task.FromResult(result);
        }

        public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
        {
            var result = new CancelRecurringPaymentResult();
            result.Errors = new[] { "Recurring payment not supported" };
            return Task.FromResult(result);
        }

        /// <summary>
        /// A null order throws. Otherwise re-posting is refused during the first minute after
        /// creation and allowed after it; for example, an order created 30 seconds ago gives 0.5
        /// minutes, which is below 1, so the result is false.
        /// </summary>
        public Task<bool> CanRePostProcessPaymentAsync(Order order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            if ((DateTime.UtcNow - order.CreatedOnUtc).TotalMinutes < 1)
                return Task.FromResult(false);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns an empty warnings list, so every submitted payment form passes.
        /// </summary>
        public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
        {
            //you can implement here any validation rules if needed

            var warnings = new List<string>();
            return Task.FromResult<IList<string>>(warnings);
        }

        /// <summary>
        /// Returns an empty request, because no payment details are gathered on the store side.
        /// </summary>
        public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
        {
            var paymentInfo = new ProcessPaymentRequest();

            return Task.FromResult(paymentInfo);
        }

        public override string GetConfigurationPageUrl()
        {
            // Unlike _storeUrl, GetStoreLocation is used here untrimmed, and "Admin/..." is
            // appended directly to whatever it returns.
            return $"{_webHelper.GetStoreLocation()}Admin/PaymentPostfinanceCheckout/Configure";
        }

        public Type GetPublicViewComponent()
        {
            // The view component type and the two name members must stay consistent with the
            // component that renders the payment info step.
            return typeof(Components.PaymentPostfinanceCheckoutViewComponent);
        }

        public string GetPublicViewComponentName()
        {
            return "PaymentPostfinanceCheckout";
        }

        public void GetPublicViewComponent(out string viewComponentName)
        {
            viewComponentName = "PaymentPostfinanceCheckout";
        }

        /// <summary>
        /// Install plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            //settings
            var settings = new PostfinanceCheckoutPaymentSettings
            {
                Currency = "CHF"
            };
            // Only Currency is set; every other setting, including the payment method ids and
            // Live, keeps its type default until configured.
            await _settingService.SaveSettingAsync(settings);

            //locales
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Plugins.Payments.PostfinanceCheckout.Fields.RedirectionTip"] = "You will be redirected to Postfinance Checkout site to complete the order.",

                ["Plugins.Payments.PostfinanceCheckout.Fields.SpaceID"] = "SpaceID",
                ["Plugins.Payments.PostfinanceCheckout.Fields.SpaceID.hint"] = "https://checkout.postfinance.ch -> SpaceID",
                ["Plugins.Payments.PostfinanceCheckout.Fields.applicationUserID"] = "Application User ID",
                ["Plugins.Payments.PostfinanceCheckout.Fields.applicationUserID.hint"] = "https://checkout.postfinance.ch -> Account -> Application Users -> Application User ID",
                ["Plugins.Payments.PostfinanceCheckout.Fields.authenticationKey"] = "Authentication Key",
                ["Plugins.Payments.PostfinanceCheckout.Fields.authenticationKey.hint"] = "https://checkout.postfinance.ch -> Account -> Application Users -> Authentication Key",
                ["Plugins.Payments.PostfinanceCheckout.Fields.americanexpress"] = "American Express",
                ["Plugins.Payments.PostfinanceCheckout.Fields.americanexpress.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> American Express -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.mastercard"] = "Mastercard",
                ["Plugins.Payments.PostfinanceCheckout.Fields.mastercard.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> Mastercard -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.paypal"] = "PayPal",
                ["Plugins.Payments.PostfinanceCheckout.Fields.paypal.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> PayPal -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.postfinancecard"] = "PostFinance Card",
                ["Plugins.Payments.PostfinanceCheckout.Fields.postfinancecard.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> PostFinance Card -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.postfinanceefinance"] = "PostFinance E-Finance",
                ["Plugins.Payments.PostfinanceCheckout.Fields.postfinanceefinance.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> PostFinance E-Finance -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.powerpay"] = "PowerPay - Rechnung",
                ["Plugins.Payments.PostfinanceCheckout.Fields.powerpay.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> PowerPay - Rechnung -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.twint"] = "TWINT",
                ["Plugins.Payments.PostfinanceCheckout.Fields.twint.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> TWINT -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.chinaunionpay"] = "China Union Pay",
                ["Plugins.Payments.PostfinanceCheckout.Fields.chinaunionpay.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> China Union Pay -> number on the right under Payment Method",
                ["Plugins.Payments.PostfinanceCheckout.Fields.visa"] = "Visa",
                ["Plugins.Payments.PostfinanceCheckout.Fields.visa.hint"] = "https://checkout.postfinance.ch -> Space -> Configuration -> Connectors -> Visa -> number on the right under Payment Method",

                ["Plugins.Payments.PostfinanceCheckout.Fields.Currency"] = "Currency",
                ["Plugins.Payments.PostfinanceCheckout.Fields.Currency.hint"] = "Currency",

                ["Plugins.Payments.PostfinanceCheckout.Fields.Live"] = "Go Live -> you need a Purchase Code (http://shop.obrolin.ch)",
                ["Plugins.Payments.PostfinanceCheckout.Fields.Live.hint"] = "Go Live -> you need a Purchase Code (http://shop.obrolin.ch)",
                ["Plugins.Payments.PostfinanceCheckout.Fields.PurchaseCode"] = "Purchase Code (http://shop.obrolin.ch)",
                ["Plugins.Payments.PostfinanceCheckout.Fields.PurchaseCode.hint"] = "Purchase Code (http://shop.obrolin.ch)",

                ["plugins.payments.postfinanceCheckout.paymentmethoddescription"] = "PostFinance Checkout",
            });

            // The base install runs after the settings and resources are saved.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            //settings
            await _settingService.DeleteSettingAsync<PostfinanceCheckoutPaymentSettings>();

            //locales
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.RedirectionTip");
            // Each resource key added in InstallAsync is deleted by its own name, so a key added
            // there must also be removed here.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.SpaceID");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.SpaceID.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.authenticationKey");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.authenticationKey.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.applicationUserID");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.applicationUserID.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.americanexpress");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.americanexpress.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.mastercard");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.mastercard.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.paypal");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.paypal.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.postfinancecard");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.postfinancecard.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.postfinanceefinance");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.postfinanceefinance.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.powerpay");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.powerpay.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.twint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.twint.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.chinaunionpay");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.chinaunionpay.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.visa");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.visa.hint");

            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.Currency");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.Currency.hint");

            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.Live");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.Live.hint");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.PurchaseCode");
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.PostfinanceCheckout.Fields.PurchaseCode.hint");

            // The base uninstall runs after the settings and resources are removed.
            await base.UninstallAsync();
        }

        /// <summary>
        /// Gets a payment method description that will be displayed on checkout pages in the public store
        /// </summary>
        /// <returns>Payment method description</returns>
        public async Task<string> GetPaymentMethodDescriptionAsync()
        {
            // Delegates to PaymentMethodDescriptionAsync, which builds the text from the enabled
            // payment method ids.
            return await PaymentMethodDescriptionAsync();
        }

        /// <summary>
        /// Lists the names of the payment methods whose id is above zero, each followed by a
        /// suffix. Example with only TWINT and Visa enabled and the default suffix: "TWINT - Visa -
        /// " is built, and its trailing "- " is cut to give "TWINT - Visa ". With nothing enabled
        /// the result is empty.
        /// </summary>
        public async Task<string> PaymentMethodDescriptionAsync()
        {
            StringBuilder sb = new StringBuilder();
            var suffix = " - ";
            // When GetPostfinanceCheckoutUrl is non-empty it replaces the " - " separator, so the
            // same text that prefixes transaction fields then appears after each name.
            if (GetPostfinanceCheckoutUrl().Length > 0) suffix = " " + GetPostfinanceCheckoutUrl();
            if (Americanexpress > 0) { sb.Append("American Express" + suffix); }
            if (Mastercard > 0) { sb.Append("Mastercard" + suffix); }
            if (Paypal > 0) { sb.Append("PayPal" + suffix); }
            if (Postfinancecard > 0) { sb.Append("PostFinance Card" + suffix); }
            if (Postfinanceefinance > 0) { sb.Append("PostFinance E-Finance" + suffix); }
            if (Powerpay > 0) { sb.Append("PowerPay Rechnung" + suffix); }
            if (Twint > 0) { sb.Append("TWINT" + suffix); }
            if (Chinaunionpay > 0) { sb.Append("China Union Pay" + suffix); }
            if (Visa > 0) { sb.Append("Visa" + suffix); }
            string paymentMethods = sb.ToString();
            // The final cut applies only when the text ends in "- ", as it does with the default
            // suffix; the length check keeps Substring from failing on short or empty text.
            if (paymentMethods.Length >= 2 && paymentMethods.Substring(paymentMethods.Length - 2) == "- ") paymentMethods = paymentMethods.Substring(0, paymentMethods.Length - 2);
            return paymentMethods;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether capture is supported
        /// </summary>
        public bool SupportCapture
        {
            // Reports false, in line with CaptureAsync, which returns an error.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether partial refund is supported
        /// </summary>
        public bool SupportPartiallyRefund
        {
            // Reports false, in line with RefundAsync, which returns an error for full and partial
            // refunds alike.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether refund is supported
        /// </summary>
        public bool SupportRefund
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether void is supported
        /// </summary>
        public bool SupportVoid
        {
            // Reports false, in line with VoidAsync, which returns an error.
            get { return false; }
        }
        #endregion
        /// <summary>
        /// Supplies the two fixed parts that GetPostfinanceCheckoutUrl hashes together with the
        /// space id and the store URL; part 1 gives a number computed from constants, and part 0
        /// gives characters taken from a constant string.
        /// </summary>
        private string GetCodePart(int part)
        {
            int i = 17;
            int j = 2;
            j = j << 1;
            i += 100;
            i += j * 100;
            i += 100;

            // Any part greater than zero returns the number, and zero or a negative value returns
            // the assembled characters.
            if (part > 0) return (i * 2).ToString();
            else return "ojwkdlxhqaaspwlfasejl▀▄▀dopjfd".Substring(10, 2) + "ojwkdlxhqaaspwlfasejl▀▄▀dopjfd".Substring(4, 1) + "ojwkdlxhqaaspwlfasejl▀▄▀dopjfd".Substring(15, 1) + "ojwkdlxhqaaspwlfasejl▀▄▀dopjfd".Substring(11, 5);
        }
        /// <summary>
        /// Gets a recurring payment type of payment method
        /// </summary>
        public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

        /// <summary>
        /// Gets a payment method type
        /// </summary>
        public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

        /// <summary>
        /// Gets a value indicating whether we should display a payment information page for this plugin
        /// </summary>
        public bool SkipPaymentInfo => false;
    }
}
