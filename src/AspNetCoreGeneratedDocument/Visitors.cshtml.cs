/*
 * Renders the visitors dashboard for a VisitorsViewModel inside the shared layout, with the same
 * range dropdown, error banner and IsConfigured gate as the goals page. When configured, browsers
 * and countries each appear as a table beside a chart in a two-column grid, and session-duration
 * buckets appear as a chart only. Each of the three lists is used twice: as a canvas or no-data
 * message in the body, and as camel-cased JSON in AdditionalScripts that Chart.js draws into that
 * canvas. Each chart script is therefore guarded by the same Any() test as its canvas. Changing
 * the dropdown posts the new span and reloads the page.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using EPiServer;
    using EPiServer.Cms.Shell.UI.Helpers;
    using EPiServer.Framework.Routing;
    using EPiServer.Framework.Web;
    using EPiServer.Framework.Web.Resources;
    using EPiServer.Web.Mvc.Html;
    using EPiServer.Web.Routing;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using EPiServer.Shell.UI.Controllers;
    using EPiServer.Shell.UI.Helpers;

    /// <summary>
    /// The view engine locates this page by the Identifier path. CreateNewOnMetadataUpdate has a
    /// metadata update build a replacement type rather than edit this one in place.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/Analytics/Visitors.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class TalneTor_Views_Views_Analytics_Visitors : Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalneTor.Optimizely.Connector.Models.VisitorsViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits the body in the order of the calls below. The two DefineSection lambdas run later,
        /// when the layout asks for them. No call is awaited, hence the suppressed CS1998 warning.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            // Resolved relative to this view's folder. Because ASP.NET Core throws for a defined
            // section the layout neither renders nor ignores, that layout must render Header and
            // AdditionalScripts.
            Layout = "../Shared/_Layout.cshtml";
WriteLiteral("\n");

// The integrity hash makes the browser reject the Chart.js file if its content differs. The three
// chart scripts further down need the Chart global it defines to be loaded before they run. The
// styles add a two-col grid on top of the goals page's set.
DefineSection("Header", async () => {
WriteLiteral(@"
    <script src=""https://cdn.jsdelivr.net/npm/chart.js@4.4.0/dist/chart.umd.min.js"" integrity=""sha384-e6nUZLBkQ86NJ6TVVKAeSaK8jWa3NhkYWZFomE39AvDbQWeie9PlQqM3pmYW5d1g"" crossorigin=""anonymous""></script>
    <style>
        .dashboard-container { padding: 24px; max-width: 1400px; margin: 0 auto; }
        .dashboard-header { display: flex; justify-content: space-between; align-items: center; margin-bottom: 24px; }
        .date-span-selector { display: flex; gap: 10px; align-items: center; }
        .date-span-selector select { padding: 8px 12px; border: 1px solid #e0e0e0; border-radius: 4px; background: white; font-size: 14px; cursor: pointer; }
        .chart-container { background: #fff; border: 1px solid #e0e0e0; border-radius: 8px; padding: 20px; margin-bottom: 30px; box-shadow: 0 2px 4px rgba(0,0,0,0.05); }
        .chart-container h2 { margin: 0 0 20px 0; font-size: 18px; font-weight: 600; color: #333; }
        .table-container { background: #fff; border: 1px solid #e0e0e0; border-radius: 8px; padding");
// The previous literal ends partway through a CSS declaration. Back-to-back WriteLiteral calls
// concatenate directly, so the output is unaffected.
WriteLiteral(@": 20px; margin-bottom: 30px; box-shadow: 0 2px 4px rgba(0,0,0,0.05); overflow-x: auto; }
        .table-container h2 { margin: 0 0 20px 0; font-size: 18px; font-weight: 600; color: #333; }
        .data-table { width: 100%; border-collapse: collapse; }
        .data-table th, .data-table td { text-align: left; padding: 12px; border-bottom: 1px solid #e0e0e0; }
        .data-table th { background-color: #f5f5f5; font-weight: 600; color: #333; font-size: 14px; }
        .data-table td { color: #666; font-size: 14px; }
        .data-table tr:hover { background-color: #f9f9f9; }
        .error-message { background: #fff3cd; border: 1px solid #ffc107; border-radius: 8px; padding: 20px; margin-bottom: 30px; color: #856404; }
        .no-data { text-align: center; padding: 40px; color: #999; }
        .two-col { display: grid; grid-template-columns: 1fr 1fr; gap: 20px; }
        ");
// At viewport widths of 900px or less, the two-column grid becomes one column, so each table
// stacks above its chart.
WriteLiteral(@"@media (max-width: 900px) { .two-col { grid-template-columns: 1fr; } }
    </style>
");
return;
});
WriteLiteral("\n<div class=\"dashboard-container\">\n    <div class=\"dashboard-header\">\n        <h1>");

#nullable restore
#line 26 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
       // Each GetString call resolves a resource key in the current UI culture, and Write
       // HTML-encodes the text it returns.
       Write(Translate.GetString("/talnetor/visitors/title"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h1>\n        <div class=\"date-span-selector\">\n            <label for=\"dateSpanSelect\">");

#nullable restore
#line 28 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(Translate.GetString("/talnetor/common/daterange"));

#line default
#line hidden
#nullable disable

WriteLiteral("</label>\n            <select id=\"dateSpanSelect\">\n                <option value=\"7\" ");

#nullable restore
#line 30 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                    // Only the option equal to DateSpanDays receives the selected
                                    // attribute. With 14, for example, the second option is
                                    // preselected. Any other value leaves all five unmarked, and
                                    // the browser falls back to showing the first option, 7.
                                    Write(Model.DateSpanDays == 7 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 30 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                         Write(Translate.GetString("/talnetor/common/last7days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"14\" ");

#nullable restore
#line 31 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                     Write(Model.DateSpanDays == 14 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 31 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last14days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"30\" ");

#nullable restore
#line 32 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                     Write(Model.DateSpanDays == 30 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 32 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last30days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"60\" ");

#nullable restore
#line 33 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                     Write(Model.DateSpanDays == 60 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 33 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last60days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"90\" ");

#nullable restore
#line 34 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                     Write(Model.DateSpanDays == 90 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 34 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last90days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n            </select>\n        </div>\n    </div>\n\n");

#nullable restore
#line 39 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
     // The banner is independent of IsConfigured and appears for any non-empty message. Its text
     // is HTML-encoded by Write.
     if (!string.IsNullOrEmpty(Model.ErrorMessage))
    {

#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"error-message\"><strong>Error:</strong> ");

#nullable restore
#line 41 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                      Write(Model.ErrorMessage);

#line default
#line hidden
#nullable disable

WriteLiteral("</div>\n");

#nullable restore
#line 42 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("\n");

#nullable restore
#line 44 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
     // Gates all three data blocks. When this is false, the body has only the header, the dropdown
     // and the optional banner, and each chart script below is skipped by the same flag.
     if (Model.IsConfigured)
    {

#line default
#line hidden
#nullable disable

// Each grid row pairs a table with a chart of the same list: browsers first, then countries.
WriteLiteral("        <div class=\"two-col\">\n            <div class=\"table-container\">\n                <h2>");

#nullable restore
#line 47 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
               Write(Translate.GetString("/talnetor/visitors/browsers"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 48 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                 // With no browser rows, a view-specific message replaces the table, while the
                 // chart cell beside it shows the shared nodata text.
                 if (Model.Browsers.Any())
                {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                    <table class=""data-table"">
                        <thead><tr><th>");

#nullable restore
#line 50 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                  Write(Translate.GetString("/talnetor/common/browser"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th><th>");

#nullable restore
#line 50 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                             Write(Translate.GetString("/talnetor/common/sessions"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th><th>");

#nullable restore
#line 50 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                    Write(Translate.GetString("/talnetor/common/visitors"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th></tr></thead>\n                        <tbody>\n");

#nullable restore
#line 52 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                            // Rows follow the list's own order, since nothing is sorted here. The
                            // browser name is HTML-encoded on output.
                            foreach (var b in Model.Browsers)
                            {

#line default
#line hidden
#nullable disable

WriteLiteral("                                <tr>\n                                    <td>");

#nullable restore
#line 54 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(b.Browser);

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                    <td>");

#nullable restore
#line 55 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   // Sessions and visitors are formatted with N0, so 1500 prints
                                   // as 1,500 under en-US, with separators following the current
                                   // culture.
                                   Write(b.Sessions.ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                    <td>");

#nullable restore
#line 56 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(b.Visitors.ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                </tr>\n");

#nullable restore
#line 58 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                            }

#line default
#line hidden
#nullable disable

WriteLiteral("                        </tbody>\n                    </table>\n");

#nullable restore
#line 61 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 63 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                              Write(Translate.GetString("/talnetor/visitors/nobrowserdata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 63 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                       }

#line default
#line hidden
#nullable disable

WriteLiteral("            </div>\n\n            <div class=\"chart-container\">\n                <h2>");

#nullable restore
#line 66 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
               Write(Translate.GetString("/talnetor/visitors/browserdist"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 67 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                 // Must stay in step with the browsers chart script's condition. If the canvas is
                 // missing while that script runs, getElementById returns null and the chart
                 // fails.
                 if (Model.Browsers.Any())
                {

#line default
#line hidden
#nullable disable

// browsersChart is the id the pie script looks up. The aria-label gives the canvas a text
// alternative.
WriteLiteral("                    <canvas id=\"browsersChart\" role=\"img\" aria-label=\"Browser distribution chart\" style=\"max-height: 400px;\"></canvas>\n");

#nullable restore
#line 69 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 71 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                // The chart cells use the common nodata key, unlike
                                                // the tables, which have their own messages.
                                                Write(Translate.GetString("/talnetor/common/nodata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 71 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                }

#line default
#line hidden
#nullable disable

WriteLiteral("            </div>\n        </div>\n");

#nullable restore
#line 74 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
        
#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"two-col\">\n            <div class=\"table-container\">\n                <h2>");

#nullable restore
#line 76 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
               Write(Translate.GetString("/talnetor/visitors/countries"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 77 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                 // An empty country list swaps the table for the nocountrydata message.
                 if (Model.Countries.Any())
                {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                    <table class=""data-table"">
                        <thead><tr><th>");

#nullable restore
#line 79 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                  Write(Translate.GetString("/talnetor/common/country"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th><th>");

#nullable restore
#line 79 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                            Write(Translate.GetString("/talnetor/common/sessions"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th><th>");

#nullable restore
#line 79 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                    Write(Translate.GetString("/talnetor/common/visitors"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th></tr></thead>\n                        <tbody>\n");

#nullable restore
#line 81 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                            // One row per country in model order, with the country name
                            // HTML-encoded.
                            foreach (var c in Model.Countries)
                            {

#line default
#line hidden
#nullable disable

WriteLiteral("                                <tr>\n                                    <td>");

#nullable restore
#line 83 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(c.Country);

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                    <td>");

#nullable restore
#line 84 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(c.Sessions.ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                    <td>");

#nullable restore
#line 85 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                   Write(c.Visitors.ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                </tr>\n");

#nullable restore
#line 87 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                            }

#line default
#line hidden
#nullable disable

WriteLiteral("                        </tbody>\n                    </table>\n");

#nullable restore
#line 90 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 92 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                              Write(Translate.GetString("/talnetor/visitors/nocountrydata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 92 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                       }

#line default
#line hidden
#nullable disable

WriteLiteral("            </div>\n\n            <div class=\"chart-container\">\n                <h2>");

#nullable restore
#line 95 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
               Write(Translate.GetString("/talnetor/visitors/bycountry"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 96 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                 // The countries script repeats this test, so its canvas always exists when it
                 // runs.
                 if (Model.Countries.Any())
                {

#line default
#line hidden
#nullable disable

// countriesChart is the element the horizontal bar script renders into.
WriteLiteral("                    <canvas id=\"countriesChart\" role=\"img\" aria-label=\"Visitors by country chart\" style=\"max-height: 400px;\"></canvas>\n");

#nullable restore
#line 98 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 100 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                Write(Translate.GetString("/talnetor/common/nodata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 100 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                }

#line default
#line hidden
#nullable disable

WriteLiteral("            </div>\n        </div>\n");

#nullable restore
#line 103 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
        
#line default
#line hidden
#nullable disable

// Session durations have no table, only this chart, and its canvas is capped at 300px high instead
// of 400px.
WriteLiteral("        <div class=\"chart-container\">\n            <h2>");

#nullable restore
#line 104 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
           Write(Translate.GetString("/talnetor/visitors/sessionduration"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 105 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
             // The duration script checks the same condition, so durationChart is present whenever
             // that script runs.
             if (Model.SessionDurations.Any())
            {

#line default
#line hidden
#nullable disable

WriteLiteral("                <canvas id=\"durationChart\" role=\"img\" aria-label=\"Session duration distribution chart\" style=\"max-height: 300px;\"></canvas>\n");

#nullable restore
#line 107 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 109 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                Write(Translate.GetString("/talnetor/visitors/nodurationdata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 109 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                       }

#line default
#line hidden
#nullable disable

WriteLiteral("        </div>\n");

#nullable restore
#line 111 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("</div>\n\n");

// The range handler in this section is written whether or not IsConfigured is true. The three
// chart scripts that follow are each written only when their list has entries.
DefineSection("AdditionalScripts", async () => {
WriteLiteral(@"
    <script>
        document.getElementById('dateSpanSelect').addEventListener('change', async function() {
            piwikUI.showLoading();
            try {
                const resp = await fetch('");

#nullable restore
#line 117 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                    // The Dashboard controller's UpdateDateSpan route is resolved
                                    // server-side and written into a quoted JavaScript string.
                                    Write(Url.Action("UpdateDateSpan", "Dashboard"));

#line default
#line hidden
#nullable disable

// Posts {"dateSpanDays":n}, with n parsed from the selected option, and sends the anti-forgery
// token in a request header. A success status reloads the page so it is rebuilt from the model.
// Any other status hides the spinner and shows a toast, and the existing data stays on screen.
WriteLiteral("', {\n                    method: 'POST', headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': getAntiForgeryToken() },\n                    body: JSON.stringify({ dateSpanDays: parseInt(this.value) })\n                });\n                if (resp.ok) window.location.reload();\n                else { piwikUI.hideLoading(); piwikUI.showToast('");

#nullable restore
#line 121 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                                                                                                                                                                               WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/faileddaterange")));

#line default
#line hidden
#nullable disable

WriteLiteral("', 'error'); }\n            } catch (e) {\n                piwikUI.hideLoading();\n                piwikUI.showToast('");

#nullable restore
#line 124 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                            // Runs only when the fetch promise rejects, such as on a network
                            // error, and shows the localized prefix followed by the error message.
                            WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/errordaterange")));

#line default
#line hidden
#nullable disable

WriteLiteral(": ' + e.message, 'error');\n            }\n        });\n    </script>\n\n");

#nullable restore
#line 128 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
     // IsConfigured is part of the test because the canvas is only written inside that block.
     if (Model.IsConfigured && Model.Browsers.Any())
    {
        // Camel-casing maps Browser and Sessions to the browser and sessions keys the pie script
        // reads. If a property is renamed, its slice loses its label or value without any error.
        var browsersJson = System.Text.Json.JsonSerializer.Serialize(Model.Browsers, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

#line default
#line hidden
#nullable disable

// Top-level const names in separate classic script elements share one global scope. browsers,
// countries and durations therefore must stay distinct, or the second declaration throws.
WriteLiteral(@"        <script>
            const browsers = ");

#nullable restore
#line 131 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                         // Raw leaves the JSON unencoded so it parses as an array literal.
                         // Encoding would turn its quotes into &quot; and the script would not
                         // parse.
                         Write(Html.Raw(browsersJson));

#line default
#line hidden
#nullable disable

// Each slice is sized by a browser's sessions, not its visitors. slice takes one colour per
// browser, in order, from the ten listed; for example, three browsers use the first three colours.
WriteLiteral(@";
            const pieColors = ['#4dc9f6','#f67019','#f53794','#537bc4','#acc236','#166a8f','#00a950','#58595b','#8549ba','#e6194b'];
            new Chart(document.getElementById('browsersChart'), {
                type: 'pie',
                data: {
                    labels: browsers.map(b => b.browser),
                    datasets: [{ data: browsers.map(b => b.sessions), backgroundColor: pieColors.slice(0, browsers.length) }]
                },
                options: { responsive: true }
            });
        </script>
");

#nullable restore
#line 143 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("\n");

#nullable restore
#line 145 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
     // Same paired condition as the countries canvas above.
     if (Model.IsConfigured && Model.Countries.Any())
    {
        // Produces country and visitors keys from Country and Visitors for the bar script.
        var countriesJson = System.Text.Json.JsonSerializer.Serialize(Model.Countries, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

#line default
#line hidden
#nullable disable

WriteLiteral(@"        <script>
            const countries = ");

#nullable restore
#line 148 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                          Write(Html.Raw(countriesJson));

#line default
#line hidden
#nullable disable

// indexAxis 'y' lays the bars horizontally with country names down the side, so the value axis
// that starts at zero with whole-number ticks is x. The legend is hidden because there is only one
// dataset.
WriteLiteral(@";
            new Chart(document.getElementById('countriesChart'), {
                type: 'bar',
                data: {
                    labels: countries.map(c => c.country),
                    datasets: [{ label: 'Visitors', data: countries.map(c => c.visitors), backgroundColor: 'rgba(54, 162, 235, 0.7)' }]
                },
                options: { responsive: true, indexAxis: 'y', plugins: { legend: { display: false } }, scales: { x: { beginAtZero: true, ticks: { precision: 0 } } } }
            });
        </script>
");

#nullable restore
#line 157 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("\n");

#nullable restore
#line 159 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
     // Guarded by the same test as durationChart, plus IsConfigured.
     if (Model.IsConfigured && Model.SessionDurations.Any())
    {
        // Bucket and Count become the bucket and count keys the duration chart reads.
        var durationsJson = System.Text.Json.JsonSerializer.Serialize(Model.SessionDurations, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

#line default
#line hidden
#nullable disable

WriteLiteral(@"        <script>
            const durations = ");

#nullable restore
#line 162 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
                         Write(Html.Raw(durationsJson));

#line default
#line hidden
#nullable disable

// Vertical bars in the list's order, one per bucket, showing each bucket's session count. The y
// axis starts at zero with whole-number ticks.
WriteLiteral(@";
            new Chart(document.getElementById('durationChart'), {
                type: 'bar',
                data: {
                    labels: durations.map(d => d.bucket),
                    datasets: [{ label: 'Sessions', data: durations.map(d => d.count), backgroundColor: 'rgba(75, 192, 192, 0.7)' }]
                },
                options: { responsive: true, plugins: { legend: { display: false } }, scales: { y: { beginAtZero: true, ticks: { precision: 0 } } } }
            });
        </script>
");

#nullable restore
#line 171 "/TalneTor.Views/Views/Analytics/Visitors.cshtml"
    }

#line default
#line hidden
#nullable disable

            return;
}
);
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled from dependency injection before ExecuteAsync. Translate resolves every /talnetor
        /// key on this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Supplies the UpdateDateSpan address used by the dropdown script.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to VisitorsViewModel; this page uses it only for Raw, to write the three JSON
        /// arrays unencoded.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalneTor.Optimizely.Connector.Models.VisitorsViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
