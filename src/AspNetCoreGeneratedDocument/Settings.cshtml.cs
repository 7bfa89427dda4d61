/*
 * Renders the site-mapping settings page, which has no server model. The server writes the
 * headings, an empty mappings table and four Dashboard action URLs, and an inline script does the
 * rest. After DOMContentLoaded the script loads TalneTor apps and CMS sites in parallel. It then
 * builds one row per site, with an app dropdown or, when no apps came back, a free-text ID box.
 * Save posts the chosen ID as JSON and Remove sends a DELETE. Both carry an anti-forgery token
 * header and, on success, reload the site list and redraw the table.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using EPiServer.Framework.Localization;
    using EPiServer.Web.Routing;

    // Typed to dynamic, and the markup never reads Model, so the action returning this view does
    // not need to supply a model.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/Dashboard/Settings.cshtml")]
    #nullable restore
    internal sealed class TalneTor_Views_Views_Dashboard_Settings : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        /// <summary>
        /// Used for the title, section heading, loading text and column headings. The intro
        /// sentence, status labels and button texts are fixed English.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Resolves the four Dashboard actions that the script calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #pragma warning disable 1998
        /// <summary>
        /// Writes markup, styles and script in one pass. Nothing here depends on request data, so
        /// every visit gets the same shell, and all site data arrives through the script's
        /// requests.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            #line 2 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
  
    // This view defines no Header section, so its style block is written inline in the body
    // instead.
    Layout = "../Shared/_Layout.cshtml";

#line default
#line hidden
            WriteLiteral("\n<h1>");
#nullable restore
#line 5 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
   Write(Translate.GetString("/talnetor/settings/title"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</h1>\n\n<div class=\"settings-container\">\n    <div class=\"settings-section\">\n        <h2>");
#nullable restore
#line 8 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
       Write(Translate.GetString("/talnetor/settings/sitemappings"));

#line default
#line hidden
#nullable disable
            // The indicator starts hidden. loadSites shows it while both loads run and hides it in
            // a finally block, whether they succeed or fail.
            WriteLiteral("</h2>\n        <p>Map each Optimizely site to a specific TalneTor website ID for tracking.</p>\n        \n        <div id=\"loading-indicator\" style=\"display: none;\">\n            <p>");
#nullable restore
#line 11 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
          // The loading text is translated on the server; only loadSites toggles its container.
          Write(Translate.GetString("/talnetor/common/loading"));

#line default
#line hidden
#nullable disable
            // The error div starts hidden, and loadSites hides it again at the start of each load.
            // The shown loaders and save/delete handlers report errors through toasts rather than
            // writing into it.
            WriteLiteral("</p>\n        </div>\n        \n        <div id=\"error-message\" class=\"error-message\" style=\"display: none;\"></div>\n        \n        <div id=\"site-mappings-container\">\n            <table class=\"site-mappings-table\">\n                <thead>\n                    <tr>\n                        <th>");
#nullable restore
#line 18 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       // Five headings, matching the five cells renderSites writes per row: name,
                       // URL, app selector, status and actions.
                       Write(Translate.GetString("/talnetor/settings/sitename"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 19 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       Write(Translate.GetString("/talnetor/settings/siteurl"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 20 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       Write(Translate.GetString("/talnetor/settings/piwikapp"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 21 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       Write(Translate.GetString("/talnetor/settings/status"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n                        <th>");
#nullable restore
#line 22 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       Write(Translate.GetString("/talnetor/settings/actions"));

#line default
#line hidden
#nullable disable
            // site-mappings-body is the only element the script rebuilds. The status-mapped and
            // status-unmapped badges, the btn variants, and the mapping-select and mapping-input
            // classes styled below are the class names renderSites writes into each row.
            WriteLiteral(@"</th>
                    </tr>
                </thead>
                <tbody id=""site-mappings-body"">
                    <!-- Populated by JavaScript -->
                </tbody>
            </table>
        </div>
    </div>
</div>

<style>
    .settings-container {
        max-width: 1200px;
        margin: 20px 0;
    }

    .settings-section {
        background: white;
        padding: 20px;
        border-radius: 4px;
        box-shadow: 0 2px 4px rgba(0,0,0,0.1);
        margin-bottom: 20px;
    }

    .settings-section h2 {
        margin-top: 0;
        color: #333;
        font-size: 1.5em;
    }

    .settings-section p {
        color: #666;
        margin-bottom: 20px;
    }

    .site-mappings-table {
        width: 100%;
        border-collapse: collapse;
        margin-top: 20px;
    }

    .site-mappings-table thead {
        background-color: #f5f5f5;
    }

    .site-mappings-table th,
    .site-mappings-table td {
        padding: 12px;
        text-align: left;
        border-bottom: 1px solid #e0e0e0;
    }

    .site-mappings-table th {
        font-weight: 600;
        color: #333;
    }

    .site-mappings-table tr:hover {
        background-color: #f9f9f9;
    }

    .mapping-input,
    .mapping-select {
        width: 100%;
        padding: 8px;
        border: 1px solid #ddd;
        border-radius: 4px;
        font-size: 14px;
        background-color: white;
    }

    .mapping-select:disabled {
        background-color: #f5f5f5;
        color: #999;
    }

    .status-badge {
        display: inline-block;
        padding: 4px 12px;
        border-radius: 12px;
        font-size: 12px;
        font-weight: 600;
    }

    .status-mapped {
        background-color: #e8f5e9;
        color: #2e7d32;
    }

    .status-unmapped {
        background-color: #fff3e0;
        color: #e65100;
    }

    .btn {
        padding: 8px 16px;
        border: none;
        border-radius: 4px;
        cursor: pointer;
        font-size: 14px;
        margin-right: 5px;
    }

    .btn-primary {
        background-color: #1976d2;
        color: white;
    }

    .btn-primary:hover {
        background-color: #1565c0;
    }

    .btn-danger {
        background-color: #d32f2f;
        color: white;
    }

    .btn-danger:hover {
        background-color: #c62828;
    }

    .btn:disabled {
        background-color: #ccc;
        cursor: not-allowed;
    }

    .error-message {
        background-color: #ffebee;
        color: #c62828;
        padding: 12px;
        border-radius: 4px;
        margin-bottom: 20px;
    }

    .success-message {
        background-color: #e8f5e9;
        color: #2e7d32;
        padding: 12px;
        border-radius: 4px;
        margin-bottom: 20px;
    }
</style>

<script>
    (function() {
        const API_URLS = {
            piwikApps: '");
#nullable restore
#line 204 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                   // Each URL is HTML-encoded and written into a single-quoted string.
                   // loadPiwikApps reads the app list from this one. A non-2xx reply quietly
                   // leaves the list empty, and a network error only shows a toast, so the page
                   // falls back to text inputs instead of failing.
                   Write(Url.Action("GetPiwikApps", "Dashboard"));

#line default
#line hidden
#nullable disable
            WriteLiteral("',\n            sites: \'");
#nullable restore
#line 205 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
              // loadOptimizeSites fetches the site list here and throws on a non-2xx status.
              // Inside loadSites that rejection makes Promise.all fail, so renderSites is skipped
              // and an error toast is shown.
              Write(Url.Action("GetSitesWithMappings", "Dashboard"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\n            saveMapping: \'");
#nullable restore
#line 206 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                     // saveMapping reads the clicked site's select, or its text input when there
                     // is no select, trims the value, and stops with an alert when it is empty.
                     // Otherwise it posts siteId, siteName and piwikWebsiteId as JSON with a
                     // RequestVerificationToken header from getAntiForgeryToken. On success it
                     // reloads only the sites, not the apps, and redraws.
                     Write(Url.Action("SaveMapping", "Dashboard"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\n            deleteMapping: \'");
#nullable restore
#line 207 "/TalneTor.Views/Views/Dashboard/Settings.cshtml"
                       // deleteMapping asks for confirmation first. It then sends DELETE with
                       // siteId URL-encoded in the query string and the same token header. A
                       // non-2xx status becomes an error toast; success reloads the sites and
                       // redraws.
                       Write(Url.Action("DeleteMapping", "Dashboard"));

#line default
#line hidden
#nullable disable
            // renderSites empties the body and appends one row per site. With apps loaded, it
            // preselects the option whose app.id strictly equals site.piwikWebsiteId, so a number
            // compared with a string matches nothing and the placeholder stays chosen. Remove
            // appears only for mapped sites. Click handlers are attached after every redraw, and
            // the old buttons go away with the cleared body, so each button holds one handler.
            // escapeHtml returns an empty string for any falsy value, so a numeric 0 shows as
            // blank.
            WriteLiteral("'\n        };\n        let sitesData = [];\n        let piwikApps = [];\n\n        async function loadPiwikApps() {\n            try {\n                const response = await fetch(API_URLS.piwikApps);\n                if (response.ok) {\n                    piwikApps = await response.json();\n                }\n            } catch (error) {\n                piwikUI.showToast('Could not load TalneTor apps', 'error');\n            }\n        }\n\n        async function loadSites() {\n            const loadingIndicator = document.getElementById('loading-indicator');\n            const errorMessage = document.getElementById('error-message');\n\n            loadingIndicator.style.display = 'block';\n            errorMessage.style.display = 'none';\n\n            try {\n                // Load Piwik apps and Optimizely sites in parallel\n                await Promise.all([loadPiwikApps(), loadOptimizeSites()]);\n                renderSites();\n            } catch (error) {\n                piwikUI.showToast('Error loading data: ' + error.message, 'error');\n            } finally {\n                loadingIndicator.style.display = 'none';\n            }\n        }\n\n        async function loadOptimizeSites() {\n            const response = await fetch(API_URLS.sites);\n            if (!response.ok) {\n                throw new Error('Failed to load sites');\n            }\n            sitesData = await response.json();\n        }\n\n        function buildAppOptions(selectedId) {\n            let options = '<option value=\"\">-- Select a TalneTor app --</option>';\n            piwikApps.forEach(app => {\n                const selected = app.id === selectedId ? ' selected' : '';\n                options += '<option value=\"' + escapeHtml(app.id) + '\"' + selected + '>' + escapeHtml(app.name) + ' (' + escapeHtml(app.id) + ')</option>';\n            });\n            return options;\n        }\n\n        function renderSites() {\n            const tbody = document.getElementById('site-mappings-body');\n            tbody.innerHTML = '';\n\n            sitesData.forEach(site => {\n                const row = document.createElement('tr');\n\n                const statusBadge = site.isMapped\n                    ? '<span class=\"status-badge status-mapped\">Mapped</span>'\n                    : '<span class=\"status-badge status-unmapped\">Not Mapped</span>';\n\n                const appSelector = piwikApps.length > 0\n                    ? '<select class=\"mapping-select\" data-site-id=\"' + escapeHtml(site.siteId) + '\">' + buildAppOptions(site.piwikWebsiteId) + '</select>'\n                    : '<input type=\"text\" class=\"mapping-input\" data-site-id=\"' + escapeHtml(site.siteId) + '\" value=\"' + escapeHtml(site.piwikWebsiteId || '') + '\" placeholder=\"Enter Piwik Website ID\">';\n\n                row.innerHTML =\n                    '<td>' + escapeHtml(site.siteName) + '</td>' +\n                    '<td>' + escapeHtml(site.siteUrl || 'N/A') + '</td>' +\n                    '<td>' + appSelector + '</td>' +\n                    '<td>' + statusBadge + '</td>' +\n                    '<td>' +\n                        '<button class=\"btn btn-primary save-btn\" data-site-id=\"' + escapeHtml(site.siteId) + '\" data-site-name=\"' + escapeHtml(site.siteName) + '\">Save</button>' +\n                        (site.isMapped ? ' <button class=\"btn btn-danger delete-btn\" data-site-id=\"' + escapeHtml(site.siteId) + '\">Remove</button>' : '') +\n                    '</td>';\n\n                tbody.appendChild(row);\n            });\n\n            // Attach event handlers to the newly created buttons\n            document.querySelectorAll('.save-btn').forEach(btn => {\n                btn.addEventListener('click', function() {\n                    const siteId = this.getAttribute('data-site-id');\n                    const siteName = this.getAttribute('data-site-name');\n                    saveMapping(siteId, siteName);\n                });\n            });\n\n            document.querySelectorAll('.delete-btn').forEach(btn => {\n                btn.addEventListener('click', function() {\n                    const siteId = this.getAttribute('data-site-id');\n                    deleteMapping(siteId);\n                });\n            });\n        }\n\n        async function saveMapping(siteId, siteName) {\n            const selector = document.querySelector('select[data-site-id=\"' + siteId + '\"]')\n                          || document.querySelector('input[data-site-id=\"' + siteId + '\"]');\n            const piwikWebsiteId = selector.value.trim();\n\n            if (!piwikWebsiteId) {\n                alert('Please select a TalneTor app');\n                return;\n            }\n\n            try {\n                const response = await fetch(API_URLS.saveMapping, {\n                    method: 'POST',\n                    headers: {\n                        'Content-Type': 'application/json',\n                        'RequestVerificationToken': getAntiForgeryToken()\n                    },\n                    body: JSON.stringify({\n                        siteId: siteId,\n                        siteName: siteName,\n                        piwikWebsiteId: piwikWebsiteId\n                    })\n                });\n\n                if (!response.ok) {\n                    throw new Error('Failed to save mapping');\n                }\n\n                // Reload sites to refresh the UI\n                await loadOptimizeSites();\n                renderSites();\n                piwikUI.showToast('Mapping saved successfully', 'success');\n            } catch (error) {\n                piwikUI.showToast('Error saving mapping: ' + error.message, 'error');\n            }\n        }\n\n        async function deleteMapping(siteId) {\n            if (!confirm('Are you sure you want to remove this mapping?')) {\n                return;\n            }\n\n            try {\n                const response = await fetch(API_URLS.deleteMapping + '?siteId=' + encodeURIComponent(siteId), {\n                    method: 'DELETE',\n                    headers: {\n                        'RequestVerificationToken': getAntiForgeryToken()\n                    }\n                });\n\n                if (!response.ok) {\n                    throw new Error('Failed to delete mapping');\n                }\n\n                // Reload sites to refresh the UI\n                await loadOptimizeSites();\n                renderSites();\n                piwikUI.showToast('Mapping removed successfully', 'success');\n            } catch (error) {\n                piwikUI.showToast('Error deleting mapping: ' + error.message, 'error');\n            }\n        }\n\n        function escapeHtml(text) {\n            if (!text) return '';\n            const map = {\n                '&': '&amp;',\n                '<': '&lt;',\n                '>': '&gt;',\n                '\"': '&quot;',\n                \"'\": '&#039;'\n            };\n            return text.replace(/[&<>\"']/g, m => map[m]);\n        }\n\n        function showSuccessMessage(message) {\n            const errorDiv = document.getElementById('error-message');\n            errorDiv.className = 'success-message';\n            errorDiv.textContent = message;\n            errorDiv.style.display = 'block';\n\n            setTimeout(() => {\n                errorDiv.style.display = 'none';\n                errorDiv.className = 'error-message';\n            }, 3000);\n        }\n\n        // Load sites on page load\n        document.addEventListener('DOMContentLoaded', loadSites);\n    })();\n</script>");
            }
            #pragma warning restore 1998
    }
}
#pragma warning restore 1591
