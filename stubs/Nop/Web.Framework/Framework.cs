// Stand-in for the nopCommerce web framework (Nop.Web.Framework): admin area name, base controller,
// the admin filter, base model, resource display names, base view component and route provider contract.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePaymentController : Controller
    {
        /// <summary>
        /// Gives the access denied page (403)
        /// </summary>
        protected virtual IActionResult AccessDeniedView() =>
            new ContentResult { StatusCode = 403, Content = "Access denied", ContentType = "text/html" };
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Lets administrators only reach the action; anybody else gets 403
    /// </summary>
    public class AuthorizeAdminAttribute : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
            if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                context.Result = new StatusCodeResult(403);
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Names the locale resource that gives a model property its display name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NopResourceDisplayNameAttribute : Attribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }

    /// <summary>
    /// Gives a property marked with NopResourceDisplayNameAttribute the resource as its display name, read anew each time
    /// </summary>
    public class NopMetadataProvider : IDisplayMetadataProvider
    {
        private readonly ILocalizationService _localizationService;

        public NopMetadataProvider(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            if (context.Attributes.OfType<NopResourceDisplayNameAttribute>().FirstOrDefault() is { } attribute)
                context.DisplayMetadata.DisplayName = () => _localizationService.GetResourceAsync(attribute.ResourceKey).Result;
        }
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}
