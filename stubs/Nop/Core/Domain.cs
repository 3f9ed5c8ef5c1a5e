// Stand-in for the nopCommerce entities and settings classes (Nop.Core): only the properties that the
// plugin and the stand-in host use.
namespace Nop.Core
{
    /// <summary>
    /// Base class for entities; the identifier is given when the entity is stored
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a class whose properties are stored as settings, one per property
    /// </summary>
    public interface ISettings
    {
    }

    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }

        /// <summary>
        /// Price including tax
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Tax rate in percent, included in the price; stands in for the rate of the product's tax category
        /// </summary>
        public decimal TaxRate { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public string City { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        /// <summary>
        /// Names the customer in the customer cookie
        /// </summary>
        public Guid CustomerGuid { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// "M" or "F"
        /// </summary>
        public string Gender { get; set; }

        /// <summary>
        /// Stands in for the Administrators role
        /// </summary>
        public bool IsAdmin { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public class CurrencySettings : Configuration.ISettings
    {
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string LanguageCulture { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public class Log : BaseEntity
    {
        public string ShortMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }

        /// <summary>
        /// "rate:amount;" pairs
        /// </summary>
        public string TaxRates { get; set; }
        public decimal OrderShippingInclTax { get; set; }
        public decimal OrderTotal { get; set; }
        public Payments.PaymentStatus PaymentStatus { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Price of the whole line including tax
        /// </summary>
        public decimal PriceInclTax { get; set; }

        /// <summary>
        /// Price of the whole line excluding tax
        /// </summary>
        public decimal PriceExclTax { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }

    public class ShoppingCartSettings : Configuration.ISettings
    {
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending = 10,
        Paid = 30
    }

    public class PaymentSettings : Configuration.ISettings
    {
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Data
{
    /// <summary>
    /// Keeps the entities of one type in memory, in the order they were inserted
    /// </summary>
    public class Repository<TEntity> where TEntity : Core.BaseEntity
    {
        private readonly List<TEntity> _entities = new();

        /// <summary>
        /// A copy of the stored entities
        /// </summary>
        public IList<TEntity> Table
        {
            get { lock (_entities) return _entities.ToList(); }
        }

        public TEntity GetById(int id) => Table.FirstOrDefault(entity => entity.Id == id);

        public void Insert(TEntity entity)
        {
            lock (_entities)
            {
                entity.Id = _entities.Count == 0 ? 1 : _entities.Max(e => e.Id) + 1;
                _entities.Add(entity);
            }
        }

        public void Delete(TEntity entity)
        {
            lock (_entities) _entities.Remove(entity);
        }
    }
}
