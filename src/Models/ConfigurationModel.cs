/*
 * Carries the plugin's configuration form data: fifteen values with the same names and types as
 * PostfinanceCheckoutPaymentSettings, each tagged with a localized display-name resource key and
 * followed by a bool whose name adds _OverrideForStore. Those flags go together with
 * ActiveStoreScopeConfiguration to mark values set per store.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.PostfinanceCheckout.Models
{
    /// <summary>
    /// As a record, instances compare by their property values instead of by reference.
    /// </summary>
    public record ConfigurationModel : BaseNopModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// SpaceID is numeric (long), while the authentication key and user ID below are strings.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.SpaceID")]
		public long SpaceID { get; set; }
		/// <summary>
		/// Each override flag is linked to its setting only by the shared name prefix, so renaming
		/// a setting means renaming its flag too.
		/// </summary>
		public bool SpaceID_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.AuthenticationKey")]
		public string AuthenticationKey { get; set; }
		public bool AuthenticationKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.ApplicationUserID")]
		public string ApplicationUserID { get; set; }
		public bool ApplicationUserID_OverrideForStore { get; set; }

        /// <summary>
        /// These nine fields, down to Visa, hold long numbers rather than on/off switches, even
        /// though each is paired with a bool override flag.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Americanexpress")]
		public long Americanexpress { get; set; }
		public bool Americanexpress_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Mastercard")]
		public long Mastercard { get; set; }
		public bool Mastercard_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Paypal")]
		public long Paypal { get; set; }
		public bool Paypal_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Postfinancecard")]
		public long Postfinancecard { get; set; }
		public bool Postfinancecard_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Postfinanceefinance")]
		public long Postfinanceefinance { get; set; }
		public bool Postfinanceefinance_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Powerpay")]
		public long Powerpay { get; set; }
		public bool Powerpay_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Twint")]
		public long Twint { get; set; }
		public bool Twint_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Chinaunionpay")]
		public long Chinaunionpay { get; set; }
		public bool Chinaunionpay_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Visa")]
		public long Visa { get; set; }
		public bool Visa_OverrideForStore { get; set; }

        /// <summary>
        /// Currency is free text; nothing in the model limits it to a set of codes.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Currency")]
		public string Currency { get; set; }
		public bool Currency_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.Live")]
		public bool Live { get; set; }
		public bool Live_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.PostfinanceCheckout.Fields.PurchaseCode")]
		public string PurchaseCode { get; set; }
		public bool PurchaseCode_OverrideForStore { get; set; }
    }
}
