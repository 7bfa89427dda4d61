/*
 * Renders the goals dashboard for a GoalsPageViewModel inside the shared layout. ExecuteAsync
 * writes the HTML in order, and Write HTML-encodes each value it outputs. Two sections hold the
 * Chart.js include with the styles, and the page scripts, for the layout to place. DateSpanDays
 * preselects the range dropdown, ErrorMessage adds a banner, and IsConfigured gates the metric
 * cards, trend chart and per-goal table. The trend list is used twice: as a canvas in the body and
 * as camel-cased JSON that a script draws into that canvas. Changing the dropdown posts the new
 * span to the Dashboard controller and reloads the page.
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
    /// The Identifier value is the view path the view engine matches to find this page.
    /// CreateNewOnMetadataUpdate makes a metadata update to a running app swap in a new type
    /// instead of patching this one.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/Analytics/Goals.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class TalneTor_Views_Views_Analytics_Goals : Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalneTor.Optimizely.Connector.Models.GoalsPageViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page into the output in call order. The method has no await, which is why
        /// CS1998 is silenced around it. The DefineSection lambdas are only registered here and run
        /// when the layout renders them, so their output appears where the layout places them, not
        /// at this point in the body.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            // The path is resolved from this view's folder. That layout has to render both Header
            // and AdditionalScripts, because ASP.NET Core throws for a defined section that the
            // layout neither renders nor ignores.
            Layout = "../Shared/_Layout.cshtml";
WriteLiteral("\n");

// Loads Chart.js with an integrity hash and crossorigin=anonymous, so the browser refuses the file
// if its bytes don't match. The chart script in AdditionalScripts depends on the Chart global this
// defines, so it must load first.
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
// Continues the previous literal in the middle of a CSS property. Consecutive WriteLiteral calls
// append with nothing between them, so the split never shows in the output.
WriteLiteral(@": 20px; margin-bottom: 30px; box-shadow: 0 2px 4px rgba(0,0,0,0.05); overflow-x: auto; }
        .table-container h2 { margin: 0 0 20px 0; font-size: 18px; font-weight: 600; color: #333; }
        .data-table { width: 100%; border-collapse: collapse; }
        .data-table th, .data-table td { text-align: left; padding: 12px; border-bottom: 1px solid #e0e0e0; }
        .data-table th { background-color: #f5f5f5; font-weight: 600; color: #333; font-size: 14px; }
        .data-table td { color: #666; font-size: 14px; }
        .data-table tr:hover { background-color: #f9f9f9; }
        .metrics-grid { display: grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap: 20px; margin-bottom: 30px; }
        .metric-card { background: #fff; border: 1px solid #e0e0e0; border-radius: 8px; padding: 20px; box-shadow: 0 2px 4px rgba(0,0,0,0.05); }
        .metric-card h3 { margin: 0 0 8px 0; font-size: 14px; font-weight: 500; color: #666; text-transform: uppercase; }
        .metric-card .value { font-size: 3");
WriteLiteral(@"2px; font-weight: 700; color: #333; margin: 0; }
        .error-message { background: #fff3cd; border: 1px solid #ffc107; border-radius: 8px; padding: 20px; margin-bottom: 30px; color: #856404; }
        .no-data { text-align: center; padding: 40px; color: #999; }
    </style>
");
return;
});
// From here on, everything written outside a DefineSection lambda becomes the page body that the
// layout emits through RenderBody.
WriteLiteral("\n<div class=\"dashboard-container\">\n    <div class=\"dashboard-header\">\n        <h1>");

#nullable restore
#line 26 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
       // GetString looks up the localized text for a resource key path in the current UI culture.
       // Write then HTML-encodes the result.
       Write(Translate.GetString("/talnetor/goals/title"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h1>\n        <div class=\"date-span-selector\">\n            <label for=\"dateSpanSelect\">");

#nullable restore
#line 28 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                   Write(Translate.GetString("/talnetor/common/daterange"));

#line default
#line hidden
#nullable disable

WriteLiteral("</label>\n            <select id=\"dateSpanSelect\">\n                <option value=\"7\" ");

#nullable restore
#line 30 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                    // Adds the bare selected attribute only to the option whose
                                    // value equals DateSpanDays. For example, a span of 30 renders
                                    // the third option as <option value="30" selected>. A span
                                    // that is not 7, 14, 30, 60 or 90 marks no option, and the
                                    // browser then shows the first one, 7.
                                    Write(Model.DateSpanDays == 7 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 30 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                         Write(Translate.GetString("/talnetor/common/last7days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"14\" ");

#nullable restore
#line 31 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                     Write(Model.DateSpanDays == 14 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 31 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last14days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"30\" ");

#nullable restore
#line 32 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                     Write(Model.DateSpanDays == 30 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 32 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last30days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"60\" ");

#nullable restore
#line 33 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                     Write(Model.DateSpanDays == 60 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 33 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last60days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n                <option value=\"90\" ");

#nullable restore
#line 34 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                     Write(Model.DateSpanDays == 90 ? "selected" : "");

#line default
#line hidden
#nullable disable

WriteLiteral(">");

#nullable restore
#line 34 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                            Write(Translate.GetString("/talnetor/common/last90days"));

#line default
#line hidden
#nullable disable

WriteLiteral("</option>\n            </select>\n        </div>\n    </div>\n\n");

#nullable restore
#line 39 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
     // The banner does not depend on IsConfigured, so it can appear together with the data
     // sections. Because Write HTML-encodes the message, any markup in it is displayed as text.
     if (!string.IsNullOrEmpty(Model.ErrorMessage))
    {

#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"error-message\"><strong>Error:</strong> ");

#nullable restore
#line 41 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                      Write(Model.ErrorMessage);

#line default
#line hidden
#nullable disable

WriteLiteral("</div>\n");

#nullable restore
#line 42 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("\n");

#nullable restore
#line 44 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
     // Cards, chart and table render only when IsConfigured is true. Otherwise the page holds just
     // the header, the dropdown and any error banner, and the chart script is skipped by the same
     // test.
     if (Model.IsConfigured)
    {

#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"metrics-grid\">\n            <div class=\"metric-card\">\n                <h3>");

#nullable restore
#line 47 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
               Write(Translate.GetString("/talnetor/goals/totalconversions"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h3>\n                <p class=\"value\">");

#nullable restore
#line 48 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                            // The total is summed from the daily trend, not from the per-goal
                            // rows, and an empty trend gives 0. N0 adds group separators and drops
                            // decimals in the current culture, so 12345 becomes 12,345 under
                            // en-US.
                            Write(Model.ConversionTrend.Sum(c => c.Conversions).ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</p>\n            </div>\n            <div class=\"metric-card\">\n                <h3>");

#nullable restore
#line 51 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
               Write(Translate.GetString("/talnetor/goals/goalstracked"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h3>\n                <p class=\"value\">");

#nullable restore
#line 52 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                            // The goals-tracked figure is the number of GoalBreakdown rows,
                            // written without N0 formatting.
                            Write(Model.GoalBreakdown.Count);

#line default
#line hidden
#nullable disable

WriteLiteral("</p>\n            </div>\n        </div>\n");

#nullable restore
#line 57 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
        
#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"chart-container\">\n            <h2>");

#nullable restore
#line 58 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
           Write(Translate.GetString("/talnetor/goals/conversiontrend"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 59 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
             // The script section repeats this test together with IsConfigured, so the chart
             // script only runs when this canvas exists. If the two tests drift apart,
             // getElementById returns null and the chart fails.
             if (Model.ConversionTrend.Any())
            {

#line default
#line hidden
#nullable disable

// conversionChart is the id the trend script looks up. The role and aria-label attributes give the
// canvas a text alternative.
WriteLiteral("                <canvas id=\"conversionChart\" role=\"img\" aria-label=\"Conversion trend chart\" style=\"max-height: 400px;\"></canvas>\n");

#nullable restore
#line 61 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 63 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                  Write(Translate.GetString("/talnetor/goals/notrenddata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 63 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                                       }

#line default
#line hidden
#nullable disable

WriteLiteral("        </div>\n");

#nullable restore
#line 65 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
        
#line default
#line hidden
#nullable disable

WriteLiteral("        <div class=\"table-container\">\n            <h2>");

#nullable restore
#line 66 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
           Write(Translate.GetString("/talnetor/goals/goalbreakdown"));

#line default
#line hidden
#nullable disable

WriteLiteral("</h2>\n");

#nullable restore
#line 67 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
             // An empty breakdown shows the localized no-data message instead of a table with only
             // a header.
             if (Model.GoalBreakdown.Any())
            {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                <table class=""data-table"">
                    <thead><tr><th>");

#nullable restore
#line 69 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                              Write(Translate.GetString("/talnetor/common/goal"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th><th>");

#nullable restore
#line 69 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                         Write(Translate.GetString("/talnetor/common/conversions"));

#line default
#line hidden
#nullable disable

WriteLiteral("</th></tr></thead>\n                    <tbody>\n");

#nullable restore
#line 71 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                        // Rows are written in the order the model supplies them, with no sorting
                        // here.
                        foreach (var g in Model.GoalBreakdown)
                        {

#line default
#line hidden
#nullable disable

WriteLiteral("                            <tr>\n                                <td>");

#nullable restore
#line 73 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                               Write(g.GoalName);

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                                <td>");

#nullable restore
#line 74 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                               Write(g.Conversions.ToString("N0"));

#line default
#line hidden
#nullable disable

WriteLiteral("</td>\n                            </tr>\n");

#nullable restore
#line 76 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                        }

#line default
#line hidden
#nullable disable

WriteLiteral("                    </tbody>\n                </table>\n");

#nullable restore
#line 79 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable

WriteLiteral(" <div class=\"no-data\">");

#nullable restore
#line 81 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                Write(Translate.GetString("/talnetor/goals/nogoaldata"));

#line default
#line hidden
#nullable disable

WriteLiteral("</div> ");

#nullable restore
#line 81 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                                     }

#line default
#line hidden
#nullable disable

WriteLiteral("        </div>\n");

#nullable restore
#line 83 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
    }

#line default
#line hidden
#nullable disable

WriteLiteral("</div>\n\n");

// The date-range handler in this section is emitted on every request, so the dropdown works even
// when IsConfigured is false. The chart script is added only under the condition further down.
DefineSection("AdditionalScripts", async () => {
WriteLiteral(@"
    <script>
        document.getElementById('dateSpanSelect').addEventListener('change', async function() {
            piwikUI.showLoading();
            try {
                const resp = await fetch('");

#nullable restore
#line 89 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                    // Url.Action resolves the route address at render time, and
                                    // the result is placed inside a single-quoted JavaScript
                                    // string.
                                    Write(Url.Action("UpdateDateSpan", "Dashboard"));

#line default
#line hidden
#nullable disable

// The option value is parsed to an integer, so choosing 60 posts {"dateSpanDays":60} with the
// anti-forgery token in the RequestVerificationToken header. A success status reloads the page so
// it renders again from the current model. Any other status hides the spinner and shows the
// failure toast, leaving the old data on screen.
WriteLiteral("', {\n                    method: 'POST', headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': getAntiForgeryToken() },\n                    body: JSON.stringify({ dateSpanDays: parseInt(this.value) })\n                });\n                if (resp.ok) window.location.reload();\n                else { piwikUI.hideLoading(); piwikUI.showToast('");

#nullable restore
#line 93 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                                                                                                                                                                               WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/faileddaterange")));

#line default
#line hidden
#nullable disable

WriteLiteral("', 'error'); }\n            } catch (e) {\n                piwikUI.hideLoading();\n                piwikUI.showToast('");

#nullable restore
#line 96 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                            // Reached when fetch itself rejects, as on a network failure, rather
                            // than on an HTTP error status. The error's message is appended after
                            // the localized prefix.
                            WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Translate.GetString("/talnetor/errors/errordaterange")));

#line default
#line hidden
#nullable disable

WriteLiteral(": ' + e.message, 'error');\n            }\n        });\n    </script>\n\n");

#nullable restore
#line 100 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
     if (Model.IsConfigured && Model.ConversionTrend.Any())
    {
        // Camel-case naming produces the keys the script reads, for example Conversions becomes
        // conversions. Renaming a model property changes its key, and the chart then gets
        // undefined values without any error.
        var trendJson = System.Text.Json.JsonSerializer.Serialize(Model.ConversionTrend, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

#line default
#line hidden
#nullable disable

WriteLiteral(@"        <script>
            const trend = ");

#nullable restore
#line 103 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
                     // Html.Raw writes the JSON unencoded so the browser parses it as a JavaScript
                     // array literal. A plain Write would turn its quotes into &quot; and break
                     // the script.
                     Write(Html.Raw(trendJson));

#line default
#line hidden
#nullable disable

// Draws one point per trend entry, labelled by its date. beginAtZero anchors the y axis at 0, and
// precision 0 keeps ticks at whole numbers instead of steps like 0.5 for small counts.
WriteLiteral(@";
            new Chart(document.getElementById('conversionChart'), {
                type: 'line',
                data: {
                    labels: trend.map(t => t.date),
                    datasets: [{
                        label: 'Conversions',
                        data: trend.map(t => t.conversions),
                        borderColor: 'rgb(75, 192, 192)',
                        backgroundColor: 'rgba(75, 192, 192, 0.1)',
                        tension: 0.1,
                        fill: true
                    }]
                },
                options: {
                    responsive: true,
                    plugins: { legend: { position: 'top' } },
                    scales: { y: { beginAtZero: true, ticks: { precision: 0 } } }
                }
            });
        </script>
");

#nullable restore
#line 126 "/TalneTor.Views/Views/Analytics/Goals.cshtml"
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
        /// Properties marked RazorInject are filled from dependency injection before ExecuteAsync
        /// runs. Translate is the CMS localization service that resolves every /talnetor key on
        /// this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Builds the UpdateDateSpan address written into the dropdown script.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the page's model; this page uses it only for Raw, to write the chart JSON
        /// unencoded.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalneTor.Optimizely.Connector.Models.GoalsPageViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
