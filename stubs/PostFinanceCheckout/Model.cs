// Stand-in for the PostFinanceCheckout SDK's models (PostFinanceCheckout.Model): the members the plugin sets and reads.
namespace PostFinanceCheckout.Model
{
    public enum Gender
    {
        MALE,
        FEMALE
    }

    public enum LineItemType
    {
        PRODUCT,
        SHIPPING,
        FEE,
        DISCOUNT
    }

    /// <summary>
    /// The states that the service stand-in gives and the plugin reads
    /// </summary>
    public enum TransactionState
    {
        PENDING,
        AUTHORIZED,
        COMPLETED,
        FULFILL,
        FAILED
    }

    public class AddressCreate
    {
        public string City { get; set; }
        public string Country { get; set; }
        public string EmailAddress { get; set; }
        public string FamilyName { get; set; }
        public Gender? Gender { get; set; }
        public string GivenName { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string OrganizationName { get; set; }
        public string Postcode { get; set; }
    }

    public class TaxCreate
    {
        public TaxCreate(decimal? rate, string title)
        {
            Rate = rate;
            Title = title;
        }

        public decimal? Rate { get; set; }
        public string Title { get; set; }
    }

    public class LineItemCreate
    {
        public LineItemCreate(decimal? amountIncludingTax, string name, decimal? quantity, LineItemType? type, string uniqueId)
        {
            AmountIncludingTax = amountIncludingTax;
            Name = name;
            Quantity = quantity;
            Type = type;
            UniqueId = uniqueId;
        }

        public decimal? AmountIncludingTax { get; set; }
        public string Name { get; set; }
        public decimal? Quantity { get; set; }
        public LineItemType? Type { get; set; }
        public string UniqueId { get; set; }
        public string Sku { get; set; }
        public List<TaxCreate> Taxes { get; set; }
    }

    public class TransactionCreate
    {
        public TransactionCreate(List<LineItemCreate> lineItems)
        {
            LineItems = lineItems;
        }

        public List<LineItemCreate> LineItems { get; set; }
        public List<long?> AllowedPaymentMethodConfigurations { get; set; }
        public AddressCreate BillingAddress { get; set; }
        public AddressCreate ShippingAddress { get; set; }
        public bool? ChargeRetryEnabled { get; set; }
        public string Currency { get; set; }
        public string CustomerEmailAddress { get; set; }
        public string CustomerId { get; set; }
        public string FailedUrl { get; set; }
        public string InvoiceMerchantReference { get; set; }
        public string Language { get; set; }
        public string MerchantReference { get; set; }
        public string SuccessUrl { get; set; }
    }

    /// <summary>
    /// Only Id and State are kept here; the SDK's Transaction has many more properties, and this
    /// stub skips their JSON when it reads an answer.
    /// </summary>
    public class Transaction
    {
        public long? Id { get; set; }
        public TransactionState? State { get; set; }
    }
}
