// Stand-in for nopCommerce's order, payment and plugin contracts (Nop.Services.Orders, .Payments,
// .Plugins), with the orders kept in memory.
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);

        /// <summary>
        /// Gets the items of an order; the products here are all returnable, so isNotReturnable false keeps them all
        /// </summary>
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null);

        /// <summary>
        /// Parses "rate:amount;" pairs into tax amounts by rate
        /// </summary>
        SortedDictionary<decimal, decimal> ParseTaxRates(Order order, string taxRatesStr);

        /// <summary>
        /// Searches orders, newest first, by store and customer when not 0
        /// </summary>
        Task<IList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0,
            int affiliateId = 0, int warehouseId = 0, int billingCountryId = 0, string paymentMethodSystemName = null,
            int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class OrderService : IOrderService
    {
        private readonly Repository<Order> _orders;
        private readonly Repository<OrderItem> _orderItems;

        public OrderService(Repository<Order> orders, Repository<OrderItem> orderItems)
        {
            _orders = orders;
            _orderItems = orderItems;
        }

        public Task<Order> GetOrderByIdAsync(int orderId) => Task.FromResult(_orders.GetById(orderId));

        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null) =>
            Task.FromResult<IList<OrderItem>>(isNotReturnable == true ? new List<OrderItem>() : _orderItems.Table.Where(i => i.OrderId == orderId).ToList());

        public SortedDictionary<decimal, decimal> ParseTaxRates(Order order, string taxRatesStr)
        {
            var taxRates = new SortedDictionary<decimal, decimal>();
            foreach (var pair in (taxRatesStr ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(':');
                if (parts.Length == 2 && decimal.TryParse(parts[0], CultureInfo.InvariantCulture, out var rate) &&
                    decimal.TryParse(parts[1], CultureInfo.InvariantCulture, out var amount))
                    taxRates[rate] = amount;
            }
            return taxRates;
        }

        /// <summary>
        /// Only storeId and customerId filter here. vendorId, productId, affiliateId, warehouseId,
        /// billingCountryId and paymentMethodSystemName are ignored in this stub, unlike
        /// nopCommerce, which narrows the search by each of them and returns a paged list.
        /// </summary>
        public Task<IList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0,
            int affiliateId = 0, int warehouseId = 0, int billingCountryId = 0, string paymentMethodSystemName = null,
            int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IList<Order>>(_orders.Table
                .Where(o => (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId))
                .OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id)
                .Skip(pageIndex * pageSize).Take(pageSize).ToList());
    }

    public interface IOrderProcessingService
    {
        /// <summary>
        /// Sets the payment status Paid and the paid date
        /// </summary>
        Task MarkOrderAsPaidAsync(Order order);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        /// <summary>
        /// This stub only sets the two fields. It does not check that the order may be marked paid,
        /// and it adds no order note and saves nothing, unlike nopCommerce, which throws when the
        /// order cannot be marked paid, then saves the order, adds a note and goes on with
        /// paid-order processing.
        /// </summary>
        public Task MarkOrderAsPaidAsync(Order order)
        {
            order.PaymentStatus = PaymentStatus.Paid;
            order.PaidDateUtc = DateTime.UtcNow;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Empty in this stub, as are the parser, total calculation and payment service classes that
    /// follow; the nopCommerce types of these names carry many members.
    /// </summary>
    public interface ICheckoutAttributeParser
    {
    }

    public class CheckoutAttributeParser : ICheckoutAttributeParser
    {
    }

    public interface IOrderTotalCalculationService
    {
    }

    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Payments
{
    public enum RecurringPaymentType
    {
        NotSupported = 0
    }

    public enum PaymentMethodType
    {
        Redirection = 15
    }

    public class ProcessPaymentRequest
    {
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentRequest
    {
    }

    public class RefundPaymentRequest
    {
    }

    public class VoidPaymentRequest
    {
    }

    public class CancelRecurringPaymentRequest
    {
    }

    /// <summary>
    /// Result of a payment call: successful when it has no errors
    /// </summary>
    public abstract class PaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => Errors.Count == 0;
    }

    public class ProcessPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class CapturePaymentResult : PaymentResult
    {
    }

    public class RefundPaymentResult : PaymentResult
    {
    }

    public class VoidPaymentResult : PaymentResult
    {
    }

    public class CancelRecurringPaymentResult : PaymentResult
    {
    }

    public interface IPaymentMethod : Plugins.IPlugin
    {
        Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
        Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart);
        Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart);
        Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);
        Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest);
        Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);
        Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest);
        Task<bool> CanRePostProcessPaymentAsync(Order order);
        Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form);
        Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form);
        Type GetPublicViewComponent();
        Task<string> GetPaymentMethodDescriptionAsync();
        bool SupportCapture { get; }
        bool SupportPartiallyRefund { get; }
        bool SupportRefund { get; }
        bool SupportVoid { get; }
        RecurringPaymentType RecurringPaymentType { get; }
        PaymentMethodType PaymentMethodType { get; }
        bool SkipPaymentInfo { get; }
    }

    public interface IPaymentService
    {
    }

    public class PaymentService : IPaymentService
    {
    }
}
