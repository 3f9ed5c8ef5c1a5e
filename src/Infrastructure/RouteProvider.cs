/*
 * Registers two fixed URL paths that send requests straight to actions of the
 * PaymentPostfinanceCheckout controller: one named for the checkout return, one for order
 * cancellation.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.PostfinanceCheckout.Infrastructure
{
    /// <summary>
    /// Represents plugin route provider
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // The route name must be unique among registered routes. The path has no placeholders,
            // so only this exact path matches, and the controller and action come from the
            // defaults object.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.PostfinanceCheckout.PostfinanceCheckoutReturn", "Plugins/PaymentPostfinanceCheckout/PostfinanceCheckoutReturn",
                 new { controller = "PaymentPostfinanceCheckout", action = "PostfinanceCheckoutReturn" });
            // Follows the same pattern; the action named here must exist on the controller for the
            // path to resolve.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.PostfinanceCheckout.CancelOrder", "Plugins/PaymentPostfinanceCheckout/CancelOrder",
                 new { controller = "PaymentPostfinanceCheckout", action = "CancelOrder" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => -1;
    }
}
