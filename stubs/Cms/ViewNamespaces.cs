/*
 * Stand-in for the CMS host: namespaces that the add-on's sources and compiled views import but
 * take no type from. Each holds one empty marker so that the imports resolve.
 */
namespace EPiServer.Cms.AspNetCore.HtmlHelpers { public static class NamespaceMarker { } }
namespace EPiServer.Cms.AspNetCore.Templating { public static class NamespaceMarker { } }
namespace EPiServer.Cms.Shell.UI.Helpers { public static class NamespaceMarker { } }
namespace EPiServer.Cms.UI.AspNetCore.Internal { public static class NamespaceMarker { } }
namespace EPiServer.DataAbstraction.RuntimeModel { public static class NamespaceMarker { } }
namespace EPiServer.Framework.Routing { public static class NamespaceMarker { } }
namespace EPiServer.Framework.Modules { public static class NamespaceMarker { } }
namespace EPiServer.Shell.DataAbstraction.RuntimeModel { public static class NamespaceMarker { } }
namespace EPiServer.Shell.UI.AspNetCore.Internal { public static class NamespaceMarker { } }
namespace EPiServer.Shell.UI.Controllers { public static class NamespaceMarker { } }
namespace EPiServer.Shell.UI.Helpers { public static class NamespaceMarker { } }
namespace EPiServer.Shell.Services.Rest { public static class NamespaceMarker { } }
namespace EPiServer.Templates.Internal.Views { public static class NamespaceMarker { } }
namespace EPiServer.Web.Mvc { public static class NamespaceMarker { } }
