/*
 * Renders the visitor sessions page in two parts. The server side writes the page shell, a header
 * style block into the layout's "Header" section, an error banner when the model carries a
 * message, and the session logs from the DashboardViewModel, or a no-data panel when that list is
 * null or empty. The real-time table is sent with only a loading row. An inline script then
 * fetches recent events from the Dashboard GetRealTimeEvents action, rebuilds that table body on
 * each response, and repeats every 30 seconds until the page unloads. Translated headings come
 * from LocalizationService keys under /talnetor/.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#line 2 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
using TalneTor.Optimizely.Connector.Models;

#line default
#line hidden
    using EPiServer.Framework.Localization;
    using EPiServer.Web.Routing;

    // View class for the sessions page, typed to DashboardViewModel so that Model exposes
    // ErrorMessage and SessionLogs to the markup below.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/Dashboard/Sessions.cshtml")]
    #nullable restore
    internal sealed class TalneTor_Views_Views_Dashboard_Sessions : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalneTor.Optimizely.Connector.Models.DashboardViewModel>
    #nullable disable
    {
        /// <summary>
        /// Injected localization service. Each translated heading on the page is read through it
        /// with a /talnetor/ key path, while the "Type" and "Location" column headings are written
        /// as fixed English text.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Resolves the Dashboard GetRealTimeEvents action into the path that the polling script
        /// requests.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalneTor.Optimizely.Connector.Models.DashboardViewModel> Html { get; private set; } = default!;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in document order: layout choice, header styles, title, optional
        /// error, the empty real-time table, the session logs or a no-data panel, and finally the
        /// script. Nothing here is awaited; all live data arrives later through the script's
        /// requests.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            #line 10 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
  
    // The path is relative to this view's folder. The shared layout must render the Header section
    // defined below, or ASP.NET Core rejects the page for an unrendered section.
    Layout = "../Shared/_Layout.cshtml";

#line default
#line hidden
            WriteLiteral("\n");
            // Styles go into the layout's Header section rather than the body. The
            // event-type-badge modifiers (pageview, custom_event, download, outlink, search,
            // default) are exactly the class names the script's badge mapper returns. The new-row
            // class runs the fadeIn animation that marks events absent from the previous poll.
            // Renaming either side drops the styling.
            DefineSection("Header", async() => {
                WriteLiteral("\n    <style>\n        .dashboard-container {\n            padding: 24px;\n            max-width: 1400px;\n            margin: 0 auto;\n        }\n\n        .table-container {\n            background: #ffffff;\n            border: 1px solid #e0e0e0;\n            border-radius: 8px;\n            padding: 20px;\n            margin-bottom: 30px;\n            box-shadow: 0 2px 4px rgba(0,0,0,0.05);\n            overflow-x: auto;\n        }\n\n        .table-container h2 {\n            margin: 0 0 20px 0;\n            font-size: 18px;\n            font-weight: 600;\n            color: #333;\n        }\n\n        .section-header {\n            display: flex;\n            align-items: center;\n            justify-content: space-between;\n            margin: 0 0 20px 0;\n        }\n\n        .section-header h2 {\n            margin: 0;\n        }\n\n        .live-indicator {\n            display: inline-flex;\n            align-items: center;\n            gap: 6px;\n            font-size: 13px;\n            color: #666;\n        }\n\n        .live-dot {\n            width: 8px;\n            height: 8px;\n            border-radius: 50%;\n            background: #4CAF50;\n            animation: pulse 2s infinite;\n        }\n\n        @keyframes pulse {\n            0%, 100% { opacity: 1; }\n            50% { opacity: 0.4; }\n        }\n\n        .event-type-badge {\n            display: inline-block;\n            padding: 2px 8px;\n            border-radius: 4px;\n            font-size: 12px;\n            font-weight: 500;\n            text-transform: lowercase;\n        }\n\n        .event-type-badge.pageview { background: #e3f2fd; color: #1565c0; }\n        .event-type-badge.custom_event { background: #f3e5f5; color: #7b1fa2; }\n        .event-type-badge.download { background: #fff3e0; color: #e65100; }\n        .event-type-badge.outlink { background: #e8f5e9; color: #2e7d32; }\n        .event-type-badge.search { background: #fce4ec; color: #c62828; }\n        .event-type-badge.default { background: #f5f5f5; color: #616161; }\n\n        .data-table {\n            width: 100%;\n            border-collapse: collapse;\n        }\n\n        .data-table th,\n        .data-table td {\n            text-align: left;\n            padding: 12px;\n            border-bottom: 1px solid #e0e0e0;\n        }\n\n        .data-table th {\n            background-color: #f5f5f5;\n            font-weight: 600;\n            color: #333;\n            font-size: 14px;\n        }\n\n        .data-table td {\n            color: #666;\n            font-size: 14px;\n        }\n\n        .data-table tr:hover {\n            background-color: #f9f9f9;\n        }\n\n        .data-table .new-row {\n            animation: fadeIn 0.5s ease-in;\n        }\n\n        @keyframes fadeIn {\n            from { background-color: #e8f5e9; }\n            to { background-color: transparent; }\n        }\n\n        .error-message {\n            background: #fff3cd;\n            border: 1px solid #ffc107;\n            border-radius: 8px;\n            padding: 20px;\n            margin-bottom: 30px;\n            color: #856404;\n        }\n\n        .no-data {\n            text-align: center;\n            padding: 40px;\n            color: #999;\n        }\n\n        .visitor-id {\n            font-family: monospace;\n            font-size: 12px;\n        }\n\n        .info-box {\n            background: #e3f2fd;\n            border: 1px solid #2196f3;\n            border-radius: 8px;\n            padding: 16px;\n            margin-bottom: 24px;\n            color: #0d47a1;\n        }\n\n        .info-box h3 {\n            margin: 0 0 8px 0;\n            font-size: 16px;\n            font-weight: 600;\n        }\n\n        .info-box p {\n            margin: 0;\n            font-size: 14px;\n        }\n\n        .url-cell {\n            max-width: 300px;\n            overflow: hidden;\n            text-overflow: ellipsis;\n            white-space: nowrap;\n        }\n\n        .refresh-status {\n            font-size: 12px;\n            color: #999;\n            margin-left: 12px;\n        }\n    </style>\n");
            }
            );
            WriteLiteral("\n<div class=\"dashboard-container\">\n    <h1>");
#nullable restore
#line 213 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
   // Write HTML-encodes the translated string, unlike the WriteLiteral markup around it.
   Write(Translate.GetString("/talnetor/sessionlogs/title"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</h1>\n\n");
#nullable restore
#line 215 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
     // The banner appears only for a non-null, non-empty message. The rest of the page still
     // renders after it, so the live feed keeps polling even while an error is shown.
     if (!string.IsNullOrEmpty(Model.ErrorMessage))
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"error-message\">\n            <strong>Error:</strong> ");
#nullable restore
#line 217 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                              // The message is HTML-encoded by Write, so any markup inside it
                              // shows as text.
                              Write(Model.ErrorMessage);

#line default
#line hidden
#nullable disable
            WriteLiteral("\n        </div>\n");
#nullable restore
#line 219 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Only the static frame of the real-time section is written here. Its rows come from
            // the script's renderEvents, which finds the body through the realTimeBody id.
            WriteLiteral("\n    <!-- Real-Time Events Section -->\n    <div class=\"table-container\">\n        <div class=\"section-header\">\n            <h2>\n                <span class=\"live-dot\"></span>\n                ");
#nullable restore
#line 225 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
           Write(Translate.GetString("/talnetor/sessionlogs/realtimeevents"));

#line default
#line hidden
#nullable disable
            // The refreshStatus span starts empty; the script fills it with the last update time
            // or "Update failed". The "30s" label is fixed text and must be kept in step with
            // REFRESH_INTERVAL in the script.
            WriteLiteral("\n                <span id=\"refreshStatus\" class=\"refresh-status\"></span>\n            </h2>\n            <div class=\"live-indicator\">\n                <span class=\"live-dot\"></span>\n                Auto-refreshing every 30s\n            </div>\n        </div>\n        <table class=\"data-table\" id=\"realTimeTable\">\n            <thead>\n                <tr>\n                    <th>");
#nullable restore
#line 234 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/sessionlogs/timestamp"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>Type</th>\n                    <th>");
#nullable restore
#line 236 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/common/pageurl"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>");
#nullable restore
#line 237 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/sessionlogs/visitorid"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>");
#nullable restore
#line 238 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/common/source"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>");
#nullable restore
#line 239 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/sessionlogs/device"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>");
#nullable restore
#line 240 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                   Write(Translate.GetString("/talnetor/common/browser"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    <th>Location</th>\n                </tr>\n            </thead>\n            <tbody id=\"realTimeBody\">\n                <tr><td colspan=\"8\" class=\"no-data\">");
#nullable restore
#line 244 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                                                // The placeholder row spans 8 columns, matching the
                                                // eight headings above. It stays until the first
                                                // successful fetch replaces the whole body. A failed
                                                // fetch leaves it in place, because the failure path
                                                // only changes the status text and shows a toast.
                                                Write(Translate.GetString("/talnetor/common/loading"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            </tbody>\n        </table>\n    </div>\n\n    <!-- Session Logs Table -->\n");
#nullable restore
#line 250 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
     // A null list and an empty list both take the else branch, which shows a no-data panel under
     // the same Sessions heading instead of an empty table.
     if (Model.SessionLogs != null && Model.SessionLogs.Any())
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"table-container\">\n            <h2>");
#nullable restore
#line 252 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
           Write(Translate.GetString("/talnetor/common/sessions"));

#line default
#line hidden
#nullable disable
            // Ten headings; each row below writes its ten cells in this same order.
            WriteLiteral("</h2>\n            <table class=\"data-table\">\n                <thead>\n                    <tr>\n                        <th>");
#nullable restore
#line 255 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/timestamp"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 256 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/visitorid"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 257 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/common/source"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 258 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/medium"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 259 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/device"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 260 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/common/browser"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 261 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/os"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 262 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/common/country"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 263 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/city"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 264 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                       Write(Translate.GetString("/talnetor/sessionlogs/campaign"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                    </tr>\n                </thead>\n                <tbody>\n");
#nullable restore
#line 267 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                    // One row per log, in the list's own order; nothing here sorts, filters or
                    // pages it.
                    foreach (var log in Model.SessionLogs)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <tr>\n                            <td>");
#nullable restore
#line 269 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           // A null timestamp prints "N/A". Otherwise the value is formatted as
                           // yyyy-MM-dd HH:mm, to the minute, with no time zone conversion.
                           Write(log.Timestamp?.ToString("yyyy-MM-dd HH:mm") ?? "N/A");

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td class=\"visitor-id\">");
#nullable restore
#line 270 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                                              // Long visitor IDs are cut to their first 16
                                              // characters plus "...". A 24-character ID shows 16
                                              // characters and an ellipsis; an ID of exactly 16
                                              // prints whole. The script's truncate(visitorId, 16)
                                              // applies the same rule to the live table.
                                              Write(log.VisitorId.Length > 16 ? log.VisitorId.Substring(0, 16) + "..." : log.VisitorId);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 271 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.Source);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 272 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.Medium);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 273 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.DeviceType);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 274 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.Browser);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 275 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.OperatingSystem);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 276 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.Country);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 277 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           Write(log.City);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                            <td>");
#nullable restore
#line 278 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                           // A null or empty campaign name prints as a dash, so the cell is never
                           // blank.
                           Write(string.IsNullOrEmpty(log.CampaignName) ? "-" : log.CampaignName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                        </tr>\n");
#nullable restore
#line 280 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </tbody>\n            </table>\n        </div>\n");
#nullable restore
#line 284 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable
            // Empty-list panel keeps the same heading so the page layout does not shift between
            // the two cases.
            WriteLiteral("        <div class=\"table-container\">\n            <h2>");
#nullable restore
#line 287 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
           Write(Translate.GetString("/talnetor/common/sessions"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</h2>\n            <div class=\"no-data\">");
#nullable restore
#line 288 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                            Write(Translate.GetString("/talnetor/common/nodata"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\n        </div>\n");
#nullable restore
#line 290 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // The script runs at once inside its own function scope. REFRESH_INTERVAL is in
            // milliseconds, so 30000 means 30 seconds. The endpoint URL is built on the server by
            // writing the resolved action path into a quoted string literal.
            WriteLiteral("</div>\n\n<script>\n    (function () {\n        var REFRESH_INTERVAL = 30000;\n        var apiUrl = \'");
#nullable restore
#line 296 "/TalneTor.Views/Views/Dashboard/Sessions.cshtml"
                // Write HTML-encodes the action path before it lands in the script string. The
                // fixed query asks for events from the last 30 minutes, capped at 100, which
                // matches the empty-feed message about 30 minutes.
                Write(Url.Action("GetRealTimeEvents", "Dashboard"));

#line default
#line hidden
#nullable disable
            // lastEventIds holds the eventIds of the previous batch. A row gets new-row only when
            // its id was missing from that batch, and the set is replaced after each render. Every
            // server value passes through escapeHtml before it enters innerHTML. formatTimestamp
            // shows relative age: an event 125 s old gives floor(125000/60000) = 2, so "2m ago".
            // Under one minute, including future times, gives "just now"; 60 minutes or more gives
            // local hours and minutes. Event types match case-insensitively, so PAGE_VIEW maps to
            // pageview, and unknown types fall back to default.
            WriteLiteral(@"' + '?minutesBack=30&limit=100';
        var lastEventIds = new Set();
        var timer = null;

        // Local HTML escaper to prevent XSS from Piwik-sourced visitor data
        function escapeHtml(text) {
            if (text == null) return '';
            var map = { '&': '&amp;', '<': '&lt;', '>': '&gt;', '""': '&quot;', ""'"": '&#039;' };
            return String(text).replace(/[&<>""']/g, function (m) { return map[m]; });
        }

        function getEventTypeBadgeClass(eventType) {
            if (!eventType) return 'default';
            var type = eventType.toLowerCase();
            if (type === 'page_view' || type === 'pageview') return 'pageview';
            if (type === 'custom_event' || type === 'event') return 'custom_event';
            if (type === 'download') return 'download';
            if (type === 'outlink') return 'outlink';
            if (type === 'search') return 'search';
            return 'default';
        }

        function formatTimestamp(ts) {
            if (!ts) return 'N/A';
            var d = new Date(ts);
            var now = new Date();
            var diffMs = now - d;
            var diffMin = Math.floor(diffMs / 60000);
            if (diffMin < 1) return 'just now';
            if (diffMin < 60) return diffMin + 'm ago';
            return d.toLocaleTimeString([], { hour: '2-digit', minute: '2-digit' });
        }

        function truncate(str, len) {
            if (!str) return '';
            return str.length > len ? str.substring(0, len) + '...' : str;
        }

        function formatLocation(country, city) {
            if (city && country && city !== 'N/A' && country !== 'N/A') return city + ', ' + country;
            if (country && country !== 'N/A') return country;
            return 'Unknown';
        }

        function renderEvents(events) {
            var tbody = document.getElementById('realTimeBody');
            if (!events || events.length === 0) {
                tbody.innerHTML = '<tr><td colspan=""8"" class=""no-data"">No real-time events in the last 30 minutes</td></tr>';
                lastEventIds.clear();
                return;
            }

            var newEventIds = new Set();
            var html = '';
            for (var i = 0; i < events.length; i++) {
                var e = events[i];
                var isNew = !lastEventIds.has(e.eventId);
                newEventIds.add(e.eventId);
                var badgeClass = getEventTypeBadgeClass(e.eventType);
                html += '<tr' + (isNew ? ' class=""new-row""' : '') + '>' +
                    '<td>' + escapeHtml(formatTimestamp(e.timestamp)) + '</td>' +
                    '<td><span class=""event-type-badge ' + badgeClass + '"">' + escapeHtml(e.eventType || 'N/A') + '</span></td>' +
                    '<td class=""url-cell"" title=""' + escapeHtml(e.eventUrl || '') + '"">' + escapeHtml(truncate(e.eventUrl, 50)) + '</td>' +
                    '<td class=""visitor-id"">' + escapeHtml(truncate(e.visitorId, 16)) + '</td>' +
                    '<td>' + escapeHtml(e.source || 'N/A') + '</td>' +
                    '<td>' + escapeHtml(e.deviceType || 'N/A') + '</td>' +
                    '<td>' + escapeHtml(e.browser || 'N/A') + '</td>' +
                    '<td>' + escapeHtml(formatLocation(e.country, e.city)) + '</td>' +
                    '</tr>';
            }
            tbody.innerHTML = html;
            lastEventIds = newEventIds;
        }

        function fetchRealTimeEvents() {
            var status = document.getElementById('refreshStatus');

            fetch(apiUrl, { credentials: 'same-origin' })
                .then(function (response) {
                    if (!response.ok) throw new Error('HTTP ' + response.status);
                    return response.json();
                })
                .then(function (data) {
                    renderEvents(data);
                    if (status) status.textContent = 'Updated ' + new Date().toLocaleTimeString();
                })
                .catch(function (err) {
                    piwikUI.showToast('Failed to fetch real-time events', 'error');
                    if (status) status.textContent = 'Update failed';
                });
        }

        // Initial fetch and start polling
        fetchRealTimeEvents();
        timer = setInterval(fetchRealTimeEvents, REFRESH_INTERVAL);

        // Clean up on page unload
        window.addEventListener('beforeunload', function () {
            if (timer) clearInterval(timer);
        });
    })();
");
            // One fetch runs immediately, then setInterval repeats it every 30 s without waiting
            // for the previous request to finish. Each fetch sends same-origin cookies and treats
            // a non-2xx status as an error. A failure shows a toast and "Update failed" and keeps
            // the last rendered rows. A missing or empty array clears both the table and the
            // seen-id set. formatLocation shows "city, country" only when neither value is empty
            // or "N/A", otherwise the country alone, otherwise "Unknown". The interval is cleared
            // on beforeunload.
            WriteLiteral("</script>\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
