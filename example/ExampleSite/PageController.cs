/* Renders the routed content page of the example site; 404 when no content matches the URL. */
using EPiServer.Core;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Mvc;

public class PageController(IContentRouteHelper routeHelper) : Controller
{
    public IActionResult Index() => routeHelper.Content is PageData page ? View(page) : NotFound();
}
