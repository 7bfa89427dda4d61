/*
 * Stand-in for the CMS host: client resources. The [ClientResourceRegistrator] classes of the
 * loaded assemblies are asked, once per request, for the resources a page requires; the page
 * layout writes them with Html.RequiredClientResources(RenderingTags.Header).
 */
using System.Reflection;
using System.Text;
using EPiServer.Framework.Web.Resources;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Framework.Web
{
    public static class RenderingTags
    {
        public const string Header = "Header";
        public const string Footer = "Footer";
    }
}

namespace EPiServer.Framework.Web.Resources
{
    public interface IClientResourceRegistrator
    {
        void RegisterResources(IRequiredClientResourceList requiredResources);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ClientResourceRegistratorAttribute : Attribute
    {
    }

    public interface IRequiredClientResourceList
    {
        ClientResourceSettings RequireScriptInline(string inlineScript);
    }

    public class ClientResourceSettings
    {
        public string Script { get; init; } = string.Empty;

        public string Area { get; private set; } = RenderingTags.Footer;

        public ClientResourceSettings AtHeader()
        {
            Area = RenderingTags.Header;
            return this;
        }
    }

    public class RequiredClientResourceList : IRequiredClientResourceList
    {
        public List<ClientResourceSettings> Resources { get; } = new();

        public ClientResourceSettings RequireScriptInline(string inlineScript)
        {
            var settings = new ClientResourceSettings { Script = inlineScript };
            Resources.Add(settings);
            return settings;
        }
    }
}

namespace EPiServer.Web.Mvc.Html
{
    public static class ClientResourceHtmlHelperExtensions
    {
        private const string ListKey = "EPiServer.RequiredClientResources";

        public static IHtmlContent RequiredClientResources(this IHtmlHelper html, string area)
        {
            var context = html.ViewContext.HttpContext;
            if (context.Items[ListKey] is not RequiredClientResourceList list)
            {
                list = new RequiredClientResourceList();
                var registrators = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetTypes())
                    .Where(t => t.GetCustomAttribute<ClientResourceRegistratorAttribute>() != null);
                foreach (var type in registrators)
                {
                    ((IClientResourceRegistrator)ActivatorUtilities.CreateInstance(context.RequestServices, type)).RegisterResources(list);
                }

                context.Items[ListKey] = list;
            }

            var output = new StringBuilder();
            foreach (var resource in list.Resources.Where(r => r.Area == area))
            {
                output.Append("<script>\n").Append(resource.Script).Append("</script>\n");
            }

            return new HtmlString(output.ToString());
        }
    }
}
