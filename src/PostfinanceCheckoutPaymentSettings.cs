/*
 * Holds the plugin's stored settings as an ISettings class, with the same fifteen property names
 * and types as ConfigurationModel, so values can be copied field by field between the two.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.PostfinanceCheckout
{
    public class PostfinanceCheckoutPaymentSettings : ISettings
    {
        public long SpaceID { get; set; }
        public string AuthenticationKey { get; set; }
        public string ApplicationUserID { get; set; }
        /// <summary>
        /// Stored as numbers rather than flags, matching the model's long fields.
        /// </summary>
        public long Americanexpress { get; set; }
        public long Mastercard { get; set; }
        public long Paypal { get; set; }
        public long Postfinancecard { get; set; }
        public long Postfinanceefinance { get; set; }
        public long Powerpay { get; set; }
        public long Twint { get; set; }
        public long Chinaunionpay { get; set; }
        public long Visa { get; set; }
        public string Currency { get; set; }
        public bool Live { get; set; }
        public string PurchaseCode { get; set; }
    }
}
