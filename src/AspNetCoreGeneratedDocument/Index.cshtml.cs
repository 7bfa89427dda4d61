/*
 * Renders the analytics dashboard as a Razor page typed to DashboardViewModel, inside the shared
 * layout. ExecuteAsync writes the markup from top to bottom. It opens with a Header section that
 * holds the Chart.js script and the styles, then a period selector whose selected option follows
 * Model.DateSpanDays, then an optional error box. After that it writes either the metric cards,
 * traffic chart, top pages table and current settings, or a notice that names the required
 * settings. An AdditionalScripts section posts a new period and reloads the page, and under the
 * same conditions that emit the canvas it embeds DailyTraffic as JSON for a line chart.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using EPiServer.Cms.AspNetCore.HtmlHelpers;
    using EPiServer.Cms.AspNetCore.Templating;
    using EPiServer.Cms.UI.AspNetCore.Internal;
    using EPiServer.DataAbstraction.RuntimeModel;
    using EPiServer.Framework.Localization;
    using EPiServer.Shell.DataAbstraction.RuntimeModel;
    using EPiServer.Shell.UI.AspNetCore.Internal;
    using EPiServer.Templates.Internal.Views;
    using EPiServer.Web;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Options;
    using TalneTor.Optimizely.Connector.Models;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    
    /// <summary>
    /// The Identifier metadata ties this class to the view path that MVC view lookup uses, and the
    /// relative Layout path below is resolved from that location. Because the page derives from
    /// RazorPage&lt;DashboardViewModel&gt;, Model is that type, and the controller must pass a
    /// DashboardViewModel or rendering fails.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/Dashboard/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class TalneTor_Views_Views_Dashboard_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalneTor.Optimizely.Connector.Models.DashboardViewModel>
    {
        /// <summary>
        /// Writes the page body into the response buffer in order. The two DefineSection calls only
        /// store their lambdas. Those lambdas run later, when the layout calls RenderSection, so
        /// they read Model after the body has been written. ASP.NET Core throws if a section
        /// defined here is never rendered by the layout.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #nullable restore
#line (1,2)-(2,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
  
    // Resolved relative to this view's own folder, so moving the view or the shared folder means
    // updating this path.
    Layout = "../Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable

            WriteLiteral("\n");
            // Chart.js is loaded here because the chart script in AdditionalScripts calls new
            // Chart. This tag must appear earlier in the document than that section, and the order
            // depends on where the layout renders each section. The integrity hash makes the
            // browser refuse a file whose content differs, so changing the script URL needs a
            // matching new hash. crossorigin="anonymous" is required for that check on a
            // cross-origin script. In .metrics-grid, auto-fit with a 250px minimum collapses empty
            // tracks, so the four cards stretch to share a row when it is wide enough.
            DefineSection("Header", async() => {
                WriteLiteral(@"
    <script src=""https://cdn.jsdelivr.net/npm/chart.js@4.4.0/dist/chart.umd.min.js"" integrity=""sha384-e6nUZLBkQ86NJ6TVVKAeSaK8jWa3NhkYWZFomE39AvDbQWeie9PlQqM3pmYW5d1g"" crossorigin=""anonymous""></script>
    <style>
        .dashboard-container {
            padding: 24px;
            max-width: 1400px;
            margin: 0 auto;
        }

        .dashboard-header {
            display: flex;
            justify-content: space-between;
            align-items: center;
            margin-bottom: 24px;
        }

        .date-span-selector {
            display: flex;
            gap: 10px;
            align-items: center;
        }

        .date-span-selector label {
            font-weight: 500;
            color: #333;
        }

        .date-span-selector select {
            padding: 8px 12px;
            border: 1px solid #e0e0e0;
            border-radius: 4px;
            background: white;
            font-size: 14px;
            cursor: pointer;
        }

        .date-span-selector select:hover {
            border-color: #999;
        }

        .metrics-grid {
            display: grid;
            grid-template-columns: repeat(auto-fit, minmax(250px, 1fr));
            gap: 20px;
            margin-bottom: 30px;
        }

        .metric-card {
            background: #ffffff;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            box-shadow: 0 2px 4px rgba(0,0,0,0.05);
        }

        .metric-card h3 {
            margin: 0 0 8px 0;
            font-size: 14px;
            font-weight: 500;
            color: #666;
            text-transform: uppercase;
        }

        .metric-card .value {
            font-size: 32px;
            font-weight: 700;
            color: #333;
            margin: 0;
        }

        .chart-container {
            background: #ffffff;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            margin-bottom: 30px;
            box-shadow: 0 2px 4px rgba(0,0,0,0.05);
        }

        .chart-container h2 {
            margin: 0 0 20px 0;
            font-size: 18px;
            font-weight: 600;
            color: #333;
        }

        .table-container {
            background: #ffffff;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            margin-bottom: 30px;
            box-shadow: 0 2px 4px rgba(0,0,0,0.05);
            overflow-x: auto;
        }

        .table-container h2 {
            margin: 0 0 20px 0;
            font-size: 18px;
            font-weight: 600;
            color: #333;
        }

        .data-table {
            width: 100%;
            border-collapse: collapse;
        }

        .data-table th,
        .data-table td {
            text-align: left;
            padding: 12px;
            border-bottom: 1px solid #e0e0e0;
        }

        .data-table th {
            background-color: #f5f5f5;
            font-weight: 600;
            color: #333;
            font-size: 14px;
        }

        .data-table td {
            color: #666;
            font-size: 14px;
        }

        .data-table tr:hover {
            background-color: #f9f9f9;
        }

        .settings-info {
            background: #f5f5f5;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            margin-bottom: 30px;
        }

        .settings-info h2 {
            margin: 0 0 15px 0;
            font-size: 18px;
            font-weight: 600;
            color: #333;
        }

        .settings-info p {
            margin: 8px 0;
            color: #666;
        }

        .settings-info a {
            color: #0066cc;
            text-decoration: none;
        }

        .settings-info a:hover {
            text-decoration: underline;
        }

        .error-message {
            background: #fff3cd;
            border: 1px solid #ffc107;
            border-radius: 8px;
            padding: 20px;
            margin-bottom: 30px;
            color: #856404;
        }

        .no-data {
            text-align: center;
            padding: 40px;
            color: #999;
        }
        
        .visitor-id {
            font-family: monospace;
            font-size: 12px;
        }
    </style>
");
            }
            );
            // The heading text comes from the localization service by key. A key missing from the
            // resources yields whatever LocalizationService returns for unknown keys, not an error
            // from this view.
            WriteLiteral("\n<div class=\"dashboard-container\">\n    <div class=\"dashboard-header\">\n        <h1>");
#nullable restore
#line (144,14)-(144,61) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
       Write(Translate.GetString("/talnetor/dashboard/title"));

#line default
#line hidden
#nullable disable

            WriteLiteral(@"</h1>
        <div class=""date-span-selector"">
            <label for=""dateSpanSelect"">");
#nullable restore
#line (146,43)-(146,89) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                  Write(Translate.GetString("/talnetor/common/daterange"));

#line default
#line hidden
#nullable disable

            // Each option writes "selected" only when DateSpanDays equals its value. For a span
            // such as 21, no option matches and the browser shows the first option, 7, even though
            // the data was fetched for 21 days.
            WriteLiteral("</label>\n            <select id=\"dateSpanSelect\">\n                <option value=\"7\" ");
#nullable restore
#line (148,35)-(148,68) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                            Write(Model.DateSpanDays == 7 ? "selected" : "");

#line default
#line hidden
#nullable disable

            WriteLiteral(">");
#nullable restore
#line (148,72)-(148,114) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                                Write(Translate.GetString("/talnetor/common/last7days"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</option>\n                <option value=\"14\" ");
#nullable restore
#line (149,36)-(149,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Model.DateSpanDays == 14 ? "selected" : "");

#line default
#line hidden
#nullable disable

            WriteLiteral(">");
#nullable restore
#line (149,74)-(149,117) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                                  Write(Translate.GetString("/talnetor/common/last14days"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</option>\n                <option value=\"30\" ");
#nullable restore
#line (150,36)-(150,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Model.DateSpanDays == 30 ? "selected" : "");

#line default
#line hidden
#nullable disable

            WriteLiteral(">");
#nullable restore
#line (150,74)-(150,117) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                                  Write(Translate.GetString("/talnetor/common/last30days"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</option>\n                <option value=\"60\" ");
#nullable restore
#line (151,36)-(151,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Model.DateSpanDays == 60 ? "selected" : "");

#line default
#line hidden
#nullable disable

            WriteLiteral(">");
#nullable restore
#line (151,74)-(151,117) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                                  Write(Translate.GetString("/talnetor/common/last60days"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</option>\n                <option value=\"90\" ");
#nullable restore
#line (152,36)-(152,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Model.DateSpanDays == 90 ? "selected" : "");

#line default
#line hidden
#nullable disable

            WriteLiteral(">");
#nullable restore
#line (152,74)-(152,117) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                                  Write(Translate.GetString("/talnetor/common/last90days"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</option>\n            </select>\n        </div>\n    </div>\n\n");
#nullable restore
#line (157,2)-(161,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    // The error box sits outside the IsConfigured branch, so it shows above either the dashboard
    // or the configuration notice. Write HTML-encodes the message, so markup in it appears as
    // text.
    if (!string.IsNullOrEmpty(Model.ErrorMessage))
    {

#line default
#line hidden
#nullable disable

            WriteLiteral("        <div class=\"error-message\">\n            <strong>Error:</strong> ");
#nullable restore
#line (159,36)-(159,54) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                              Write(Model.ErrorMessage);

#line default
#line hidden
#nullable disable

            WriteLiteral("\n        </div>\n");
#nullable restore
#line (161,6)-(162,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    }

#line default
#line hidden
#nullable disable

            WriteLiteral("\n");
#nullable restore
#line (163,2)-(311,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    // Chooses between the full dashboard and the configuration notice. Nothing inside the
    // configured branch is written when this is false, including the chart canvas.
    if (Model.IsConfigured)
    {

#line default
#line hidden
#nullable disable

            WriteLiteral("        <!-- Overall Metrics -->\n");
#nullable restore
#line (165,3)-(179,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        // A null Metrics hides all four cards at once. The chart, table and settings below still
        // render.
        if (Model.Metrics != null)
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"metrics-grid\">\n                <div class=\"metric-card\">\n                    <h3>");
#nullable restore
#line (168,26)-(168,88) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                   Write(Translate.GetString("/talnetor/dashboard/totalvisitors"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h3>\n                    <p class=\"value\">");
#nullable restore
#line (169,39)-(169,76) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                // "N0" groups thousands with no decimals using the current
                                // culture, so 12345 renders as "12,345" under en-US.
                                Write(Model.Metrics.TotalVisitors.ToString("N0"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</p>\n                </div>\n                <div class=\"metric-card\">\n                    <h" +
"3>");
#nullable restore
#line (172,26)-(172,90) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                   Write(Translate.GetString("/talnetor/dashboard/totalpageviews"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h3>\n                    <p class=\"value\">");
#nullable restore
#line (173,39)-(173,79) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                Write(Model.Metrics.TotalPageViews.ToString("N0"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</p>\n                </div>\n                <div class=\"metric-card\">\n                    <h" +
"3>");
#nullable restore
#line (176,26)-(176,90) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                   Write(Translate.GetString("/talnetor/dashboard/totalsessions"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h3>\n                    <p class=\"value\">");
#nullable restore
#line (177,39)-(177,76) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                Write(Model.Metrics.TotalSessions.ToString("N0"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</p>\n                </div>\n                <div class=\"metric-card\">\n                    <h" +
"3>");
#nullable restore
#line (180,26)-(180,92) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                   Write(Translate.GetString("/talnetor/dashboard/avgbouncerate"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h3>\n                    <p class=\"value\">");
#nullable restore
#line (181,39)-(181,71) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                 // "F1" keeps one decimal and the view appends a literal %, so the
                                 // value is shown as a percentage as-is. For example, 42.56 prints
                                 // "42.6%" and 0.4256 prints "0.4%".
                                 Write(Model.Metrics.BounceRate.ToString("F1"));

#line default
#line hidden
#nullable disable

            WriteLiteral("%</p>\n                </div>\n            </div>\n");
#nullable restore
#line (184,6)-(185,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        }

#line default
#line hidden
#nullable disable

            WriteLiteral("        <!-- Daily Traffic Chart -->\n");
#nullable restore
#line (187,3)-(204,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        // DailyTraffic must be non-null, because Any() on null throws ArgumentNullException. An
        // empty list shows the no-data message instead of the canvas.
        if (Model.DailyTraffic.Any())
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"chart-container\">\n                <h2>");
#nullable restore
#line (191,22)-(191,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
               Write(Translate.GetString("/talnetor/dashboard/dailytraffic"));

#line default
#line hidden
#nullable disable

            // The id trafficChart is what the chart script looks up with getElementById, so
            // renaming it on one side only leaves the chart script with a null element. The
            // max-height of 400px caps the canvas while Chart.js keeps its aspect ratio.
            WriteLiteral("</h2>\n                <canvas id=\"trafficChart\" style=\"max-height: 400px;\" role=\"img\"" +
" aria-label=\"Daily traffic chart showing visitors and page views over time\"></can" +
"vas>\n            </div>\n");
#nullable restore
#line (195,6)-(201,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"chart-container\">\n                <h2>");
#nullable restore
#line (198,22)-(198,70) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
               Write(Translate.GetString("/talnetor/dashboard/dailytraffic"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h2>\n                <div class=\"no-data\">");
#nullable restore
#line (199,40)-(199,80) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                Write(Translate.GetString("/talnetor/common/nodata"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</div>\n            </div>\n");
#nullable restore
#line (202,6)-(203,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        }

#line default
#line hidden
#nullable disable

            WriteLiteral("        <!-- Top Pages Table -->\n");
#nullable restore
#line (205,3)-(259,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        // TopPages must be non-null for the same reason as DailyTraffic. An empty list shows the
        // nopagedata text under the same heading.
        if (Model.TopPages.Any())
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"table-container\">\n                <h2>");
#nullable restore
#line (208,22)-(208,64) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
               Write(Translate.GetString("/talnetor/dashboard/toppages"));

#line default
#line hidden
#nullable disable

            WriteLiteral(@"</h2>
                <table class=""data-table"">
                    <thead>
                        <tr>
                            <th>");
#nullable restore
#line (212,34)-(212,73) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Translate.GetString("/talnetor/common/pageurl"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</th>\n                            <th>");
#nullable restore
#line (213,34)-(213,74) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Translate.GetString("/talnetor/common/pageviews"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</th>\n                            <th>");
#nullable restore
#line (214,34)-(214,80) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Translate.GetString("/talnetor/common/uniquepageviews"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</th>\n                            <th>");
#nullable restore
#line (215,34)-(215,74) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                           Write(Translate.GetString("/talnetor/common/bouncerate"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</th>\n                        </tr>\n                    </thead>\n                    <tbody>" +
"\n");
#nullable restore
#line (219,28)-(226,30) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                        // Rows appear in the order the model supplies them. The view neither sorts
                        // nor limits the list, so any ranking or cap must happen before the model
                        // is built.
                        foreach (var page in Model.TopPages)
                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <tr>\n                                <td>");
#nullable restore
#line (221,37)-(221,57) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                               // The URL is written as encoded text, not as a link.
                               Write(page.PageUrl);

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\n                                <td>");
#nullable restore
#line (222,37)-(222,75) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                               Write(page.PageViews.ToString("N0"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\n                                <td>");
#nullable restore
#line (223,37)-(223,81) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                               Write(page.UniquePageViews.ToString("N0"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\n                                <td>");
#nullable restore
#line (224,37)-(224,72) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                               // Same percentage convention as the overall bounce rate: the value
                               // is formatted with one decimal and a % is appended with no
                               // scaling.
                               Write(page.BounceRate.ToString("F1"));

#line default
#line hidden
#nullable disable

            WriteLiteral("%</td>\n                            </tr>\n");
#nullable restore
#line (226,30)-(227,27) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                    </tbody>\n                </table>\n            </div>\n");
#nullable restore
#line (231,6)-(237,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"table-container\">\n                <h2>");
#nullable restore
#line (234,22)-(234,64) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
               Write(Translate.GetString("/talnetor/dashboard/toppages"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h2>\n                <div class=\"no-data\">");
#nullable restore
#line (235,40)-(235,82) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                // This empty state uses a key under behavior rather than the
                                // common nodata key used by the chart, so the two messages can
                                // differ.
                                Write(Translate.GetString("/talnetor/behavior/nopagedata"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</div>\n            </div>\n");
#nullable restore
#line (238,6)-(239,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
        }

#line default
#line hidden
#nullable disable

            // Shows only BaseUrl and WebSiteId. ClientId and ClientSecret are not written to the
            // page.
            WriteLiteral("        <!-- Current Settings -->\n        <div class=\"settings-info\">\n            <h2>");
#nullable restore
#line (242,18)-(242,76) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
           Write(Translate.GetString("/talnetor/dashboard/currentsettings"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h2>\n            <p><strong>");
#nullable restore
#line (243,24)-(243,71) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                  Write(Translate.GetString("/talnetor/dashboard/baseurl"));

#line default
#line hidden
#nullable disable

            WriteLiteral(":</strong> ");
#nullable restore
#line (243,96)-(243,110) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                            Write(Model.BaseUrl);

#line default
#line hidden
#nullable disable

            WriteLiteral("</p>\n            <p><strong>");
#nullable restore
#line (244,24)-(244,73) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                  Write(Translate.GetString("/talnetor/dashboard/websiteid"));

#line default
#line hidden
#nullable disable

            WriteLiteral(":</strong> ");
#nullable restore
#line (244,98)-(244,115) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                                              Write(Model.WebSiteId);

#line default
#line hidden
#nullable disable

            WriteLiteral("</p>\n");
#nullable restore
#line (245,12)-(245,48) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
             // The link is written only for a non-empty BaseUrl, so an empty value never produces
             // an anchor with a blank href.
             if (!string.IsNullOrEmpty(Model.BaseUrl))
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <p><a");
            // The href value is written through the attribute writer, which HTML-encodes
            // Model.BaseUrl for the attribute. target="_blank" opens the address in a new tab.
            BeginWriteAttribute("href", " href=\"", 9555, "\"", 9576, 1);
#nullable restore
#line (246,29)-(246,43) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
WriteAttributeValue("", 9562, Model.BaseUrl, 9562, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">");
#nullable restore
#line (246,56)-(246,96) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                              Write(Translate.GetString("/talnetor/dashboard/openpiwik"));

#line default
#line hidden
#nullable disable

            WriteLiteral(" →</a></p>\n");
#nullable restore
#line (247,14)-(247,16) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("        </div>\n");
#nullable restore
#line (249,6)-(254,2) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable

            // Reached whenever IsConfigured is false. The error box above can still appear at the
            // same time.
            WriteLiteral("        <div class=\"settings-info\">\n            <h2>");
#nullable restore
#line (252,18)-(252,64) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
           Write(Translate.GetString("/talnetor/dashboard/configrequired"));

#line default
#line hidden
#nullable disable

            WriteLiteral("</h2>\n            <p>");
#nullable restore
#line (253,17)-(253,61) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
          Write(Translate.GetString("/talnetor/dashboard/configmessage"));

#line default
#line hidden
#nullable disable

            // The list is fixed text. The same four names appear every time this branch runs, and
            // the view does not check which of the settings is empty.
            WriteLiteral(@"</p>
            <ul>
                <li>BaseUrl</li>
                <li>ClientId</li>
                <li>ClientSecret</li>
                <li>WebSiteId</li>
            </ul>
        </div>
");
#nullable restore
#line (260,6)-(261,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    }

#line default
#line hidden
#nullable disable

            // Closes the dashboard-container div opened after the Header section. All markup for
            // both branches must be written before this line.
            WriteLiteral("</div>\n\n");
#nullable restore
#line (263,1)-(350,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
// Holds the page script. It is emitted wherever the layout renders AdditionalScripts, so the
// dateSpanSelect element must already be in the document when this script runs.
DefineSection("AdditionalScripts", async() => {
    // The handler sends the chosen number of days and then reloads the same URL instead of reading
    // the response body. The new period therefore shows only if the server keeps it between
    // requests. parseInt turns the option value "30" into 30 for the JSON body. The loading
    // indicator is shown before the request and must be hidden on every failure path.
    WriteLiteral(@"
    <script>
        // Date span selector change handler
        document.getElementById('dateSpanSelect').addEventListener('change', async function() {
            const dateSpanDays = parseInt(this.value);
            piwikUI.showLoading();
            try {
                const response = await fetch('");
#nullable restore
#line (270,47)-(270,80) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                       // Url.Action builds the endpoint from routing, so the
                                       // script follows route changes without editing a hard-coded
                                       // path.
                                       Write(Url.Action("UpdateDateSpan", "Dashboard"));

#line default
#line hidden
#nullable disable

    // The JSON body binds to a dateSpanDays property. The token is sent in the
    // RequestVerificationToken header, which is the header name ASP.NET Core antiforgery
    // validation reads by default. response.ok is true only for 2xx statuses, so any other status
    // takes the toast branch instead of reloading.
    WriteLiteral(@"', {
                    method: 'POST',
                    headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': getAntiForgeryToken() },
                    body: JSON.stringify({ dateSpanDays: dateSpanDays })
                });
                if (response.ok) {
                    window.location.reload();
                } else {
                    piwikUI.hideLoading();
                    piwikUI.showToast('");
#nullable restore
#line (278,39)-(278,92) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                                 WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/faileddaterange")));

#line default
#line hidden
#nullable disable

    // fetch rejects only on network-level failures. Those land in this catch block, which appends
    // the error's own message to the translated prefix.
    WriteLiteral(@"', 'error');
                }
            } catch (error) {
                piwikUI.hideLoading();
                piwikUI.showToast('");
#nullable restore
#line (281,35)-(281,84) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
                              WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/errordaterange")));

#line default
#line hidden
#nullable disable

    WriteLiteral(": \' + error.message, \'error\');\n            }\n        });\n    </script>\n\n");
#nullable restore
#line (287,2)-(316,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    // Repeats both conditions that emit the canvas, so the chart script runs only when the
    // trafficChart element exists. Without this guard, new Chart would receive a null element.
    if (Model.IsConfigured && Model.DailyTraffic.Any())
    {
        var jsonData = System.Text.Json.JsonSerializer.Serialize(Model.DailyTraffic, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Default });

#line default
#line hidden
#nullable disable

    WriteLiteral(@"        <script>
            // Daily Traffic Chart
            const ctx = document.getElementById('trafficChart');
            const trafficData = ");
#nullable restore
#line (294,33)-(294,54) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
           // Html.Raw writes the JSON without HTML-encoding, so it stays a JavaScript array
           // literal rather than becoming entity-escaped text. Any escaping relies on the encoder
           // chosen in the serializer options.
           Write(Html.Raw(jsonData));

#line default
#line hidden
#nullable disable

    // Both datasets share one label array built from d.date, so the points line up by list index.
    // The lists must hold one entry per day in display order, because the chart does not sort
    // them. tension 0.1 bends the lines slightly, and fill shades the area under each line.
    WriteLiteral(@";

            new Chart(ctx, {
                type: 'line',
                data: {
                    labels: trafficData.map(d => d.date),
                    datasets: [
                        {
                            label: 'Visitors',
                            data: trafficData.map(d => d.visitors),
                            borderColor: 'rgb(75, 192, 192)',
                            backgroundColor: 'rgba(75, 192, 192, 0.1)',
                            tension: 0.1,
                            fill: true
                        },
                        {
                            label: 'Page Views',
                            data: trafficData.map(d => d.pageViews),
                            borderColor: 'rgb(54, 162, 235)',
                            backgroundColor: 'rgba(54, 162, 235, 0.1)',
                            tension: 0.1,
                            fill: true
                        }
                    ]
                },
                options: {
            ");
    // beginAtZero anchors the y axis at 0 instead of the smallest value. precision 0 keeps the
    // ticks whole, so a day with at most 3 visitors gets ticks 0, 1, 2, 3 rather than halves.
    WriteLiteral(@"        responsive: true,
                    maintainAspectRatio: true,
                    plugins: {
                        legend: {
                            position: 'top',
                        },
                        title: {
                            display: false
                        }
                    },
                    scales: {
                        y: {
                            beginAtZero: true,
                            ticks: {
                                precision: 0
                            }
                        }
                    }
                }
            });
        </script>
");
#nullable restore
#line (352,6)-(353,1) "src/TalneTor.Optimizely.Connector/TalneTor.Views/Views/Dashboard/Index.cshtml"
    }

#line default
#line hidden
#nullable disable

}
);
        }
        #pragma warning restore 1998
        /// <summary>
        /// The runtime sets this injected property when the page is activated, before ExecuteAsync
        /// runs. Every visible label and toast message on the page is looked up through it by key.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used only to build the UpdateDateSpan address for the selector script.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Used for Html.Raw around the chart JSON, the one place where a value bypasses HTML
        /// encoding.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalneTor.Optimizely.Connector.Models.DashboardViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
