/*
 * Renders the plugin's PaymentInfo view from its fixed path under
 * Plugins/Payments.PostfinanceCheckout, passing no model to it.
 */
using Nop.Web.Framework.Components;
using Microsoft.AspNetCore.Mvc;

namespace Nop.Plugin.Payments.PostfinanceCheckout.Components;
[ViewComponent(Name = "PaymentPostfinanceCheckout")]
public class PaymentPostfinanceCheckoutViewComponent : NopViewComponent
{
    public IViewComponentResult Invoke()
    {
        return View("~/Plugins/Payments.PostfinanceCheckout/Views/PaymentInfo.cshtml");
    }
}
