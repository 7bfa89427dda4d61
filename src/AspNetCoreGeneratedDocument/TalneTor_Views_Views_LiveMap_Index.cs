/*
 * Renders the live map admin page for a LiveMapViewModel: it picks the shared layout, fills a
 * Header section with the D3 script tag and page styles, writes the body with localized labels,
 * and fills an AdditionalScripts section with the client script that does all live work. On the
 * server side, the view branches only on Model.UseSimulatedData and Model.ErrorMessage and embeds
 * Model.BaseUrl, which the script puts in front of every endpoint it calls. In the browser, the
 * root page is fetched first, funnels are requested once after it arrives, children are fetched on
 * double-click, and active-user counts are polled on a timer. All script functions share
 * module-level state (nodes, links, nodeDataMap, expandedNodes, childTrafficMap, orbitDots),
 * change it in place, and then call the redraw functions.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EPiServer;
using EPiServer.Data;
using EPiServer.Logging;
using EPiServer.Shell;
using TalneTor.Optimizely.Connector.Models;

namespace AspNetCoreGeneratedDocument
{
    /// <summary>
    /// The identifier ties this class to the view path it is found under. CreateNewOnMetadataUpdate
    /// makes hot reload swap in a new type for edits instead of patching this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/TalneTor.Views/Views/LiveMap/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class TalneTor_Views_Views_LiveMap_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalneTor.Optimizely.Connector.Models.LiveMapViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page body in document order and registers the two sections as delegates. The
        /// section bodies run later, when the layout renders them, so their output lands where the
        /// layout asks for it rather than here. The lambdas and this method contain no await, which
        /// is why warning 1998 is switched off around them.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The path is resolved relative to this view's folder, so it points at the Shared
            // folder one level up; moving the view means changing this path.
            Layout = "../Shared/_Layout.cshtml";
            WriteLiteral("\n");
            // The script tag carries an integrity hash, so the browser refuses to run the file if
            // its bytes differ. crossorigin=anonymous is what lets the browser perform that check
            // on a script from another origin. Changing the library means replacing both the URL
            // and the hash together.
            DefineSection("Header", async() => {
                // The container is a flex row whose height is the viewport minus 100px. The map
                // area takes the free width, and the detail panel stays at 350px with its own
                // scrollbar. The map area is position: relative so the absolutely placed controls
                // and legend anchor to its corners, and overflow: hidden clips nodes that are
                // dragged or zoomed past its edge.
                WriteLiteral(@"
    <script src=""https://cdn.jsdelivr.net/npm/d3@7.9.0/dist/d3.min.js"" integrity=""sha384-CjloA8y00+1SDAUkjs099PVfnY2KmDC2BZnws9kh8D/lX1s46w6EPhpXdqMfjK6i"" crossorigin=""anonymous""></script>
    <style>
        .livemap-container {
            padding: 24px;
            max-width: 100%;
            margin: 0 auto;
            display: flex;
            gap: 20px;
            height: calc(100vh - 100px);
        }

        .map-area {
            flex: 1;
            background: #ffffff;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            box-shadow: 0 2px 4px rgba(0,0,0,0.05);
            overflow: hidden;
            position: relative;
        }

        .detail-panel {
            width: 350px;
            background: #ffffff;
            border: 1px solid #e0e0e0;
            border-radius: 8px;
            padding: 20px;
            box-shadow: 0 2px 4px rgba(0,0,0,0.05);
            overflow-y: auto;
        }

        .detail-panel h2 {
       ");
                // In the detail panel, labels are small grey uppercase captions above each value.
                // word-wrap lets long URLs break inside the 350px panel instead of widening it.
                WriteLiteral(@"     margin: 0 0 20px 0;
            font-size: 18px;
            font-weight: 600;
            color: #333;
        }

        .detail-panel h3 {
            margin: 20px 0 10px 0;
            font-size: 16px;
            font-weight: 600;
            color: #333;
        }

        .detail-panel .info-item {
            margin-bottom: 15px;
        }

        .detail-panel .info-item label {
            display: block;
            font-size: 12px;
            color: #666;
            text-transform: uppercase;
            margin-bottom: 5px;
        }

        .detail-panel .info-item .value {
            font-size: 14px;
            color: #333;
            word-wrap: break-word;
        }

        .detail-panel .metric {
            background: #f5f5f5;
            padding: 15px;
            border-radius: 6px;
            margin-bottom: 10px;
        }

        .detail-panel .metric label {
            display: block;
            font-size: 12px;
            color: #666;
            margin-bottom: 5px;
   ");
                // The metric value is set large because it holds the live numbers that
                // showPageDetails writes, including the active-user count that polling rewrites in
                // place.
                WriteLiteral(@"     }

        .detail-panel .metric .value {
            font-size: 24px;
            font-weight: 600;
            color: #333;
        }

        .detail-panel .paths-list {
            list-style: none;
            padding: 0;
            margin: 0;
        }

        .detail-panel .paths-list li {
            padding: 8px 0;
            border-bottom: 1px solid #e0e0e0;
            font-size: 14px;
            color: #666;
        }

        .detail-panel .paths-list li:last-child {
            border-bottom: none;
        }

        .detail-panel .btn-link {
            display: inline-block;
            margin-top: 10px;
            padding: 8px 16px;
            background: #0066cc;
            color: white;
            text-decoration: none;
            border-radius: 4px;
            font-size: 14px;
        }

        .detail-panel .btn-link:hover {
            background: #0052a3;
        }

        .visitors-list {
            list-style: none;
            padding: 0;
            margin: 0;
    ");
                // Visitor rows float the relative time to the right of the location line.
                // .no-selection styles the placeholder shown until a node is clicked, and
                // .error-message styles the server-rendered error box.
                WriteLiteral(@"    }

        .visitors-list li {
            padding: 10px 0;
            border-bottom: 1px solid #e0e0e0;
            font-size: 13px;
        }

        .visitors-list li:last-child {
            border-bottom: none;
        }

        .visitor-location {
            font-weight: 500;
            color: #333;
            display: block;
        }

        .visitor-channel {
            color: #0066cc;
            font-size: 12px;
        }

        .visitor-time {
            color: #999;
            font-size: 11px;
            float: right;
        }

        .no-selection {
            text-align: center;
            padding: 40px 20px;
            color: #999;
        }

        .error-message {
            background: #fff3cd;
            border: 1px solid #ffc107;
            border-radius: 8px;
            padding: 20px;
            margin-bottom: 20px;
            color: #856404;
        }

        #map-svg {
            width: 100%;
            height: 100%;
        }

        .node circle.main-");
                // Labels ignore pointer events and cannot be selected, so a label never intercepts
                // a click or starts a text selection over a node. The .selected class is what
                // handleNodeClick toggles to give the chosen node a thicker blue outline.
                WriteLiteral(@"circle {
            cursor: pointer;
            stroke: #333;
            stroke-width: 2px;
        }

        .node text {
            font-size: 12px;
            font-family: Arial, sans-serif;
            pointer-events: none;
            user-select: none;
        }

        .node.selected circle.main-circle {
            stroke: #0066cc;
            stroke-width: 3px;
        }

        .link {
            fill: none;
            stroke: #ccc;
            stroke-width: 1.5px;
        }

        .funnel-link {
            fill: none;
            stroke: #ff9800;
            stroke-width: 2px;
            stroke-dasharray: 5, 5;
        }

        .orbit-dot {
            stroke: none;
            opacity: 0.8;
        }

        .controls {
            position: absolute;
            top: 20px;
            right: 20px;
            display: flex;
            gap: 10px;
        }

        .controls button {
            padding: 8px 16px;
            background: #f5f5f5;
            border: 1px solid #cc");
                // Full screen here is a CSS class, not the browser's Fullscreen API. The container
                // is fixed over the whole viewport with a z-index high enough to cover the
                // surrounding layout, and the map area height is recomputed for the smaller
                // padding.
                WriteLiteral(@"c;
            border-radius: 4px;
            cursor: pointer;
            font-size: 14px;
        }

        .controls button:hover {
            background: #e0e0e0;
        }

        .livemap-container.fullscreen {
            position: fixed;
            top: 0;
            left: 0;
            right: 0;
            bottom: 0;
            width: 100vw;
            height: 100vh;
            max-width: none;
            z-index: 10000;
            background: white;
            padding: 10px;
        }

        .livemap-container.fullscreen .map-area {
            height: calc(100vh - 20px);
        }

        .legend {
            position: absolute;
            bottom: 20px;
            left: 20px;
            background: rgba(255, 255, 255, 0.95);
            padding: 15px;
            border-radius: 6px;
            border: 1px solid #e0e0e0;
            font-size: 12px;
        }

        .legend-item {
            display: flex;
            align-items: center;
            margin-bottom: 8px;
    ");
                // Legend swatches are 20px circles with the same dark outline as the node circles,
                // so the colours read the same as on the map.
                WriteLiteral(@"    }

        .legend-item:last-child {
            margin-bottom: 0;
        }

        .legend-color {
            width: 20px;
            height: 20px;
            border-radius: 50%;
            margin-right: 10px;
            border: 2px solid #333;
        }
    </style>
");
            }
            );
            // Translate.GetString looks each label up by its resource key, and Write HTML-encodes
            // the result, so a translation containing markup is shown as text.
            WriteLiteral("\n<div class=\"livemap-container\">\n    <div class=\"map-area\">\n        <h1 style=\"margin: 0 0 20px 0;\">");
            Write(Translate.GetString("/talnetor/livemap/title"));
            WriteLiteral("\n");
            // The orange badge appears only when the model marks the figures as simulated.
            if (Model.UseSimulatedData)
            {
                WriteLiteral("                <span style=\"font-size: 12px; background: #ff9800; color: white; padding: 2px 8px; border-radius: 4px; vertical-align: middle; margin-left: 10px;\">");
                Write(Translate.GetString("/talnetor/livemap/demomode"));
                WriteLiteral("</span>\n");
            }
            WriteLiteral("        </h1>\n\n");
            // IsNullOrEmpty means a null message and an empty message both skip the box. Write
            // encodes the message, so it is displayed literally.
            if (!string.IsNullOrEmpty(Model.ErrorMessage))
            {
                WriteLiteral("            <div class=\"error-message\">\n                <strong>Error:</strong> ");
                Write(Model.ErrorMessage);
                WriteLiteral("\n            </div>\n");
            }
            // The ids fullscreenBtn, resetView, map-svg and detailPanel are the hooks the script
            // finds with getElementById or d3.select; renaming one here breaks the matching
            // handler.
            WriteLiteral("\n        <div class=\"controls\">\n            <button id=\"fullscreenBtn\">");
            Write(Translate.GetString("/talnetor/livemap/fullscreen"));
            WriteLiteral("</button>\n            <button id=\"resetView\">");
            Write(Translate.GetString("/talnetor/livemap/resetview"));
            // The legend colours repeat getNodeColor's thresholds by hand: green for five or more
            // users, amber for one to four, grey for none, plus the blue of the orbit dots.
            // Changing a colour in the script needs the same change here.
            WriteLiteral("</button>\n        </div>\n\n        <svg id=\"map-svg\"></svg>\n\n        <div class=\"legend\">\n            <div class=\"legend-item\">\n                <div class=\"legend-color\" style=\"background-color: #4CAF50;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/hightraffic"));
            WriteLiteral("</span>\n            </div>\n            <div class=\"legend-item\">\n                <div class=\"legend-color\" style=\"background-color: #FFC107;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/active"));
            WriteLiteral("</span>\n            </div>\n            <div class=\"legend-item\">\n                <div class=\"legend-color\" style=\"background-color: #9E9E9E;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/noactiveusers"));
            WriteLiteral("</span>\n            </div>\n            <div class=\"legend-item\">\n                <div class=\"orbit-dot legend-color\" style=\"background-color: #2196F3; border: none;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/activeusers"));
            WriteLiteral("</span>\n            </div>\n            <div class=\"legend-item\">\n                <div style=\"width: 30px; height: 2px; background-color: #ccc; margin-right: 10px;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/pagehierarchy"));
            WriteLiteral("</span>\n            </div>\n            <div class=\"legend-item\">\n                <div style=\"width: 30px; height: 2px; background-color: #ff9800; margin-right: 10px; border-top: 2px dashed #ff9800;\"></div>\n                <span>");
            Write(Translate.GetString("/talnetor/livemap/userfunnels"));
            // This placeholder lasts only until the first node click, because showPageDetails
            // replaces the panel's whole innerHTML.
            WriteLiteral("</span>\n            </div>\n        </div>\n    </div>\n\n    <div class=\"detail-panel\" id=\"detailPanel\">\n        <div class=\"no-selection\">\n            ");
            Write(Translate.GetString("/talnetor/livemap/selectnode"));
            WriteLiteral("<br>\n            <small style=\"color: #999; margin-top: 10px; display: block;\">");
            Write(Translate.GetString("/talnetor/livemap/dblclick"));
            WriteLiteral("</small>\n        </div>\n    </div>\n</div>\n\n");
            // The script reads the SVG's size as soon as it runs, so this section has to be
            // rendered after the body markup that contains map-svg.
            DefineSection("AdditionalScripts", async() => {
                // POLL_INTERVAL is in milliseconds. The number of dots per node is ceil(users /
                // DOT_SCALE_FACTOR), capped at MAX_ORBIT_DOTS. With a factor of 1, a node with 3
                // users gets 3 dots and one with 23 users gets 10.
                WriteLiteral(@"
    <script>
        // Configuration constants
        const POLL_INTERVAL = 10000; // 10 seconds
        const MAX_ORBIT_DOTS = 10; // Maximum dots per node
        const DOT_SCALE_FACTOR = 1; // 1 dot per active user
        const BASE_URL = '");
                // BASE_URL is written into a single-quoted script literal with Write, which
                // HTML-encodes it. Every fetch below builds its endpoint by appending a path to
                // this value.
                Write(Model.BaseUrl);
                // nodes and links are the arrays the force simulation reads, and nodeDataMap
                // indexes the visible nodes by contentId. expandedNodes holds the ids whose
                // children are shown, and childTrafficMap keeps the summed users of a collapsed
                // node's hidden children. width and height are read once here, so the root pin and
                // the first centre use the size at load. Zoom transforms the inner g, so
                // everything appended to it, orbit dots included, pans and scales together between
                // 0.3x and 3x. startPolling runs while GetPages is still pending, so the first
                // poll posts an empty mapping list.
                WriteLiteral(@"';
        
        let selectedNode = null;
        let simulation = null;
        let nodes = [];
        let links = [];
        let funnelLinks = [];
        let pollTimer = null;
        let nodeDataMap = new Map();
        let expandedNodes = new Set(); // Track which nodes have been expanded
        let childrenMap = new Map(); // Store children for collapsed nodes (contentId -> [{node, link}])
        let childTrafficMap = new Map(); // Store total child traffic for collapsed nodes

        // SVG setup
        const svg = d3.select(""#map-svg"");
        const width = svg.node().clientWidth;
        const height = svg.node().clientHeight;

        const g = svg.append(""g"");

        // Create zoom behavior
        const zoom = d3.zoom()
            .scaleExtent([0.3, 3])
            .on(""zoom"", (event) => {
                g.attr(""transform"", event.transform);
            });

        svg.call(zoom);

        // Initialize
        loadPageHierarchy();
        startPolling();

        function loadPageH");
                // loadPageHierarchy fetches the root page and only then asks for funnels, so the
                // funnel request carries at least the root's mapping; loadFunnels is called
                // nowhere else, so funnels are requested just this once. initializeGraph resets
                // nodes and links to the root alone and pins it at the centre through fx and fy,
                // which the simulation treats as fixed coordinates. The link force is keyed by
                // contentId, so links can be pushed with plain ids. D3 swaps those ids for node
                // objects when links are initialized, which is why later code reads
                // link.source.contentId || link.source.
                WriteLiteral(@"ierarchy() {
            fetch(`${BASE_URL}/GetPages`)
                .then(response => response.json())
                .then(data => {
                    initializeGraph(data);
                    loadFunnels();
                })
                .catch(error => {
                    piwikUI.showToast('Failed to load page hierarchy', 'error');
                });
        }

        function initializeGraph(rootPage) {
            nodes = [rootPage];
            links = [];
            nodeDataMap.set(rootPage.contentId, rootPage);
            
            // Position root in center
            rootPage.x = width / 2;
            rootPage.y = height / 2;
            rootPage.fx = width / 2;
            rootPage.fy = height / 2;
            
            createForceSimulation();
            updateVisualization();
        }

        function createForceSimulation() {
            simulation = d3.forceSimulation(nodes)
                .force(""link"", d3.forceLink(links).id(d => d.contentId).distance(150))
      ");
                // Charge -300 pushes nodes apart, and the centre force keeps the cloud around the
                // middle of the SVG. A collision radius of node radius plus 20 keeps neighbouring
                // circles and labels from overlapping. updateVisualization joins data to elements
                // by key, so existing lines and groups survive redraws: only entering elements are
                // created, exiting ones are removed, and positions are left to ticked. The link
                // key accepts either form of endpoint, id or object. Funnel lines are drawn only
                // when both endpoint ids are currently in nodes, so funnels to collapsed or
                // unloaded pages vanish until those nodes return.
                WriteLiteral(@"          .force(""charge"", d3.forceManyBody().strength(-300))
                .force(""center"", d3.forceCenter(width / 2, height / 2))
                .force(""collision"", d3.forceCollide().radius(d => getNodeRadius(d) + 20))
                .on(""tick"", ticked);
        }

        function updateVisualization() {
            // Update links
            const link = g.selectAll("".link"")
                .data(links, d => `${d.source.contentId || d.source}-${d.target.contentId || d.target}`);

            link.enter().append(""line"")
                .attr(""class"", ""link"");

            link.exit().remove();

            // Update funnel links - only show links where both nodes exist in the visualization
            const visibleFunnelLinks = funnelLinks.filter(f => {
                const sourceExists = nodes.some(n => n.contentId === f.source.contentId);
                const targetExists = nodes.some(n => n.contentId === f.target.contentId);
                return sourceExists && targetExists;
            });

  ");
                // A funnel line is keyed by its two ids, and its width attribute is strength / 20,
                // so a strength of 60 gives 3. The funnel objects never enter the simulation. Node
                // groups are keyed by contentId and receive the drag behaviour on entry, while the
                // circle carries the click and double-click handlers.
                WriteLiteral(@"          const funnelLink = g.selectAll("".funnel-link"")
                .data(visibleFunnelLinks, d => `${d.source.contentId}-${d.target.contentId}`);

            funnelLink.enter().append(""line"")
                .attr(""class"", ""funnel-link"")
                .attr(""stroke-width"", d => d.strength / 20);

            funnelLink.exit().remove();

            // Update nodes
            const node = g.selectAll("".node"")
                .data(nodes, d => d.contentId);

            const nodeEnter = node.enter().append(""g"")
                .attr(""class"", ""node"")
                .call(d3.drag()
                    .on(""start"", dragstarted)
                    .on(""drag"", dragged)
                    .on(""end"", dragended));

            // Main circle
            nodeEnter.append(""circle"")
                .attr(""class"", ""main-circle"")
                .attr(""r"", d => getNodeRadius(d))
                .style(""fill"", d => getNodeColor(d.activeUsers))
                .on(""click"", handleNodeClick)
                .on(""d");
                // The title sits below the circle at radius + 15, and the white count is centred
                // inside it. After the join, every main circle and count, old and new, is
                // recomputed from getEffectiveActiveUsers and getNodeRadius. That way, collapsing
                // or expanding also updates parents that did not enter.
                WriteLiteral(@"blclick"", handleNodeDoubleClick);

            // Label
            nodeEnter.append(""text"")
                .attr(""dy"", d => getNodeRadius(d) + 15)
                .attr(""text-anchor"", ""middle"")
                .text(d => d.title);

            // User count
            nodeEnter.append(""text"")
                .attr(""dy"", 5)
                .attr(""text-anchor"", ""middle"")
                .attr(""class"", ""user-count"")
                .style(""fill"", ""white"")
                .style(""font-size"", ""11px"")
                .style(""font-weight"", ""bold"")
                .text(d => getEffectiveActiveUsers(d));

            node.exit().remove();

            // Update existing nodes
            g.selectAll("".node circle.main-circle"")
                .attr(""r"", d => getNodeRadius(d))
                .style(""fill"", d => getNodeColor(getEffectiveActiveUsers(d)));

            g.selectAll("".node .user-count"")
                .text(d => getEffectiveActiveUsers(d));

            if (simulation) {
                simulation.node");
                // The link force is handed the current array because collapseNode replaces links
                // with a filtered copy. alpha(1) reheats the layout fully so added or removed
                // nodes settle. ticked runs on each simulation step: hierarchy lines read their
                // source and target objects directly, but funnel lines hold only ids. Each funnel
                // endpoint is therefore looked up in nodes on every tick, falling back to 0 when
                // it is missing.
                WriteLiteral(@"s(nodes);
                simulation.force(""link"").links(links);
                simulation.alpha(1).restart();
            }
        }

        // Track orbit animation angles per dot
        let orbitAngles = new Map();

        function ticked() {
            g.selectAll("".link"")
                .attr(""x1"", d => d.source.x)
                .attr(""y1"", d => d.source.y)
                .attr(""x2"", d => d.target.x)
                .attr(""y2"", d => d.target.y);

            g.selectAll("".funnel-link"")
                .attr(""x1"", d => {
                    const source = nodes.find(n => n.contentId === d.source.contentId);
                    return source ? source.x : 0;
                })
                .attr(""y1"", d => {
                    const source = nodes.find(n => n.contentId === d.source.contentId);
                    return source ? source.y : 0;
                })
                .attr(""x2"", d => {
                    const target = nodes.find(n => n.contentId === d.target.contentId);
           ");
                // Radius grows 5px per 100 views in the last hour from a base of 15, with the
                // factor capped at 5, so it ranges from 15 to 40. For example, 250 views gives 15
                // + 2.5 × 5 = 27.5, and anything from 500 views up gives 40. A collapsed node's
                // shown count is its own activeUsers plus the total stored for its hidden
                // children, e.g. 2 + 7 = 9, which turns it green.
                WriteLiteral("         return target ? target.x : 0;\n                })\n                .attr(\"y2\", d => {\n                    const target = nodes.find(n => n.contentId === d.target.contentId);\n                    return target ? target.y : 0;\n                });\n\n            g.selectAll(\".node\")\n                .attr(\"transform\", d => `translate(${d.x},${d.y})`);\n        }\n\n        function getNodeRadius(node) {\n            // Size based on traffic volume\n            const baseRadius = 15;\n            const maxRadius = 40;\n            const trafficFactor = Math.min(node.trafficLastHour / 100, 5);\n            return baseRadius + (trafficFactor * 5);\n        }\n\n        function getNodeColor(activeUsers) {\n            if (activeUsers >= 5) return \'#4CAF50\';\n            if (activeUsers >= 1) return \'#FFC107\';\n            return \'#9E9E9E\';\n        }\n\n        function getEffectiveActiveUsers(node) {\n            // Return node\'s active users plus any aggregated child traffic if collapsed\n            let total = node.activeUsers");
                // Selection is marked by comparing data objects, so only the clicked group gets
                // .selected. On double-click, stopPropagation keeps the event from the zoom
                // behaviour on the SVG, whose double-click zooms in. A double-click still delivers
                // two clicks first, so it also selects the node and loads its details. Collapsing
                // starts by gathering the ids of direct children, that is, the targets of links
                // whose source is this node.
                WriteLiteral(";\n            if (childTrafficMap.has(node.contentId)) {\n                total += childTrafficMap.get(node.contentId);\n            }\n            return total;\n        }\n\n        function handleNodeClick(event, d) {\n            event.stopPropagation();\n            selectedNode = d;\n            \n            // Update visual selection\n            g.selectAll(\".node\").classed(\"selected\", node => node === d);\n            \n            // Load and show details\n            loadPageDetails(d.contentId);\n        }\n\n        function handleNodeDoubleClick(event, d) {\n            event.stopPropagation();\n            toggleNode(d);\n        }\n\n        function toggleNode(node) {\n            if (expandedNodes.has(node.contentId)) {\n                // Collapse: hide children\n                collapseNode(node);\n            } else {\n                // Expand: show children\n                expandNode(node);\n            }\n        }\n\n        function collapseNode(node) {\n            // Find all children of this node\n            co");
                // The stored total counts each child's own users plus whatever that child had
                // stored for its own hidden children, so counts roll up through nested collapses.
                // For example, children with 3 and 2 users, where the second holds 4 from an
                // earlier collapse, store 9 on the parent. Children missing from nodeDataMap add
                // nothing.
                WriteLiteral(@"nst childNodeIds = new Set();
            const childLinks = [];
            
            links.forEach(link => {
                const sourceId = link.source.contentId || link.source;
                if (sourceId === node.contentId) {
                    const targetId = link.target.contentId || link.target;
                    childNodeIds.add(targetId);
                }
            });

            // Collapse expanded children first, so their hidden children are removed and counted
            childNodeIds.forEach(childId => {
                if (expandedNodes.has(childId)) collapseNode(nodeDataMap.get(childId));
            });

            // Calculate total traffic from children
            let totalChildTraffic = 0;
            childNodeIds.forEach(childId => {
                const childNode = nodeDataMap.get(childId);
                if (childNode) {
                    totalChildTraffic += childNode.activeUsers;
                    // Also include any aggregated child traffic from grandchildren
                    if (childTrafficMap.has(childId)) {
                        totalChildTraffic += childTrafficMap.get(childId);
                    }
                }
            });

            // Store the child traffic
            childTraffic");
                // Children are spliced out of nodes and removed from nodeDataMap and
                // expandedNodes. Dropping them from nodeDataMap is what lets expandNode add them
                // again later, since it skips ids it already knows. Only links starting at this
                // node are filtered out, and links becomes a new array, which updateVisualization
                // passes on to the link force.
                WriteLiteral(@"Map.set(node.contentId, totalChildTraffic);

            // Remove children from visualization
            childNodeIds.forEach(childId => {
                // Remove node
                const idx = nodes.findIndex(n => n.contentId === childId);
                if (idx !== -1) {
                    nodes.splice(idx, 1);
                }
                nodeDataMap.delete(childId);
                expandedNodes.delete(childId);
            });

            // Remove links to children
            links = links.filter(link => {
                const sourceId = link.source.contentId || link.source;
                return sourceId !== node.contentId;
            });

            // Mark node as collapsed
            expandedNodes.delete(node.contentId);

            updateVisualization();
        }

        function expandNode(node) {
            fetch(`${BASE_URL}/GetPageChildren?contentId=${node.contentId}`)
                .then(response => response.json())
                .then(children => {
                ");
                // expandNode changes nothing when the request returns an empty list, so the node
                // stays unexpanded and another double-click fetches again. When children arrive,
                // the stored child total is dropped because the children now show their own
                // counts. Each new child starts at a random angle, 150px from its parent, the same
                // as the link distance; an angle of 0 places it at parent.x + 150, parent.y. A
                // page already on the map is skipped together with its link, so it is not added a
                // second time.
                WriteLiteral(@"    if (children && children.length > 0) {
                        // Clear any stored child traffic since we're expanding
                        childTrafficMap.delete(node.contentId);
                        
                        // Add new nodes
                        children.forEach(child => {
                            if (!nodeDataMap.has(child.contentId)) {
                                // Position near parent
                                const angle = Math.random() * 2 * Math.PI;
                                const distance = 150;
                                child.x = node.x + Math.cos(angle) * distance;
                                child.y = node.y + Math.sin(angle) * distance;
                                
                                nodes.push(child);
                                nodeDataMap.set(child.contentId, child);
                                
                                // Add link
                                links.push({
                            ");
                // Links are pushed with plain ids, which the link force resolves to node objects
                // in the updateVisualization call that follows. A failed request or parse shows a
                // toast, as the other one-off loads do. loadPageDetails fetches the clicked page's
                // details and hands them to showPageDetails.
                WriteLiteral(@"        source: node.contentId,
                                    target: child.contentId
                                });
                            }
                        });
                        
                        // Mark node as expanded
                        expandedNodes.add(node.contentId);
                        
                        updateVisualization();
                    }
                })
                .catch(error => {
                    piwikUI.showToast('Error expanding node', 'error');
                });
        }

        function loadPageDetails(contentId) {
            fetch(`${BASE_URL}/GetPageDetails?contentId=${contentId}`)
                .then(response => response.json())
                .then(details => {
                    showPageDetails(details);
                })
                .catch(error => {
                    piwikUI.showToast('Error loading page details', 'error');
                });
        }

        function showPageDetails(details) {
");
                // escapeHtml relies on the browser: assigning textContent and reading innerHTML
                // turns characters such as < and & into entities. Each visitor's time, location
                // and channel go through it, and an empty or missing list shows a single
                // placeholder row. The panel's innerHTML is replaced as a whole on each call, so
                // earlier content and any references to its elements are discarded.
                WriteLiteral(@"            function escapeHtml(text) {
                const div = document.createElement('div');
                div.textContent = text;
                return div.innerHTML;
            }

            const visitorsHtml = details.latestVisitors && details.latestVisitors.length > 0
                ? details.latestVisitors.map(v => `
                    <li>
                        <span class=""visitor-time"">${escapeHtml(v.timeAgo)}</span>
                        <span class=""visitor-location"">${escapeHtml(v.location)}</span>
                        <span class=""visitor-channel"">${escapeHtml(v.channel)}</span>
                    </li>
                `).join('')
                : '<li style=""color: #999;"">No recent visitors</li>';

            const detailPanel = document.getElementById('detailPanel');
            detailPanel.innerHTML = `
                <h2>Page Details</h2>
                
                <div class=""info-item"">
                    <label>Page Title</label>
                    <div clas");
                // The activeUsersValue id is what updateActiveUsers looks up to rewrite this
                // number between clicks.
                WriteLiteral(@"s=""value"">${escapeHtml(details.title)}</div>
                </div>

                <div class=""info-item"">
                    <label>URL</label>
                    <div class=""value"">${escapeHtml(details.url)}</div>
                </div>

                <div class=""metric"">
                    <label>Active Users (Now)</label>
                    <div class=""value"" id=""activeUsersValue"">${details.activeUsers}</div>
                </div>

                <div class=""metric"">
                    <label>Traffic (Last Hour)</label>
                    <div class=""value"">${details.trafficLastHour} views</div>
                </div>

                <h3>Latest Visitors</h3>
                <ul class=""visitors-list"">
                    ${visitorsHtml}
                </ul>

                <h3>Typical Paths</h3>
                <ul class=""paths-list"">
                    ${details.typicalPaths && details.typicalPaths.length > 0
                        ? details.typicalPaths.map(path =>
                      ");
                // A typical path may be a plain string or an object with from, to and count. For
                // example, { from: 'Home', to: 'Contact', count: 12 } renders as Home → Contact
                // (12). The edit link opens in a new tab. loadFunnels POSTs the current node
                // mappings as JSON and sends the token from getAntiForgeryToken in the
                // RequestVerificationToken header, which is the header name ASP.NET Core
                // antiforgery reads by default.
                WriteLiteral(@"      typeof path === 'string'
                                ? `<li>${escapeHtml(path)}</li>`
                                : `<li>${escapeHtml(path.from)} &rarr; ${escapeHtml(path.to)} <small style=""color:#999;"">(${path.count})</small></li>`
                        ).join('')
                        : '<li style=""color: #999;"">No path data available</li>'}
                </ul>

                <a href=""${escapeHtml(details.editUrl)}"" class=""btn-link"" target=""_blank"">Edit Page in CMS</a>
            `;
        }

        function loadFunnels() {
            const mappings = getPageMappings();
            fetch(`${BASE_URL}/GetFunnels`, {
                method: 'POST',
                headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': getAntiForgeryToken() },
                body: JSON.stringify(mappings)
            })
                .then(response => response.json())
                .then(data => {
                    funnelLinks = data.map(f => ({
                        sourc");
                // Each funnel item becomes an object whose ends are { contentId } wrappers, the
                // same shape the visibility filter and ticked read, and the whole list replaces
                // funnelLinks before a redraw. orbitDots holds one entry per drawn dot, with an id
                // made of contentId and dot index. orbitAnimFrame is non-null while the animation
                // loop is scheduled. animateOrbits creates its layer on first use and builds the
                // set of dots that the current counts call for.
                WriteLiteral(@"e: { contentId: f.fromPageId },
                        target: { contentId: f.toPageId },
                        strength: f.strength
                    }));
                    updateVisualization();
                })
                .catch(error => {
                    piwikUI.showToast('Error loading funnels', 'error');
                });
        }

        let orbitDotsGroup = null;
        let orbitAnimFrame = null;
        let orbitDots = []; // Array of {element, node, angle, speed, radius}

        function animateOrbits() {
            if (!orbitDotsGroup) {
                orbitDotsGroup = g.append(""g"").attr(""class"", ""orbit-dots-layer"");
            }

            // Build desired dot list from current node data
            const desiredDots = new Map();
            nodes.forEach(node => {
                const totalUsers = getEffectiveActiveUsers(node);
                const numDots = Math.min(Math.ceil(totalUsers / DOT_SCALE_FACTOR), MAX_ORBIT_DOTS);
                for (let i = 0; i < numDo");
                // Dots whose id is still wanted are kept with their current angle and orbit
                // radius, and are crossed off the desired map; the rest are removed from the SVG.
                // Whatever remains in the map is new. New dots are spread evenly at index / total
                // of a full turn, so four dots start at 0, π/2, π and 3π/2.
                WriteLiteral(@"ts; i++) {
                    desiredDots.set(`${node.contentId}-${i}`, {
                        node: node,
                        index: i,
                        total: numDots
                    });
                }
            });

            // Remove dots that are no longer needed
            orbitDots = orbitDots.filter(d => {
                if (!desiredDots.has(d.id)) {
                    d.element.remove();
                    return false;
                }
                desiredDots.delete(d.id);
                return true;
            });

            // Add new dots
            desiredDots.forEach((info, id) => {
                const el = orbitDotsGroup.append(""circle"")
                    .attr(""class"", ""orbit-dot"")
                    .attr(""r"", 3)
                    .style(""fill"", ""#2196F3"");

                orbitDots.push({
                    id: id,
                    element: el,
                    node: info.node,
                    angle: (info.index / info.total) * 2 *");
                // Each dot gets its own speed between 0.016 and 0.024 radians per frame, so dots
                // drift apart over time. Its orbit is 10px outside the node's radius at the moment
                // the dot is created. The loop is started only when none is scheduled, so repeated
                // polls do not stack loops. orbitAnimLoop ends itself and clears orbitAnimFrame
                // once no dots remain, which lets the next animateOrbits call start it again.
                // Nodes without a position yet are treated as sitting at 0, and getPageMappings
                // sends an empty url for nodes without one.
                WriteLiteral(@" Math.PI,
                    speed: (0.8 + Math.random() * 0.4) * 0.02, // radians per frame
                    radius: getNodeRadius(info.node) + 10
                });
            });

            // Start the animation loop if not already running
            if (!orbitAnimFrame && orbitDots.length > 0) {
                orbitAnimLoop();
            }
        }

        function orbitAnimLoop() {
            if (orbitDots.length === 0) {
                orbitAnimFrame = null;
                return;
            }

            orbitDots.forEach(d => {
                d.angle += d.speed;
                const x = (d.node.x || 0) + Math.cos(d.angle) * d.radius;
                const y = (d.node.y || 0) + Math.sin(d.angle) * d.radius;
                d.element.attr(""cx"", x).attr(""cy"", y);
            });

            orbitAnimFrame = requestAnimationFrame(orbitAnimLoop);
        }

        function getPageMappings() {
            return nodes.map(n => ({ contentId: n.contentId, url: n.url || '' }));
        }");
                // The first poll runs at once and later ones run every POLL_INTERVAL; pollTimer is
                // kept so the unload handler can clear it. Each poll POSTs the same kind of
                // mapping list as the funnel request. Failures are swallowed, so a failing
                // endpoint leaves the last counts on screen without any message. pageUsers is
                // keyed as page_ followed by the contentId, e.g. page_42, and nodes with no entry
                // keep their previous count.
                WriteLiteral(@"

        function startPolling() {
            // Do an immediate first poll
            pollActiveUsers();
            pollTimer = setInterval(pollActiveUsers, POLL_INTERVAL);
        }

        function pollActiveUsers() {
            const mappings = getPageMappings();
            fetch(`${BASE_URL}/GetActiveUsers`, {
                method: 'POST',
                headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': getAntiForgeryToken() },
                body: JSON.stringify(mappings)
            })
                .then(response => response.json())
                .then(data => {
                    updateActiveUsers(data.pageUsers);
                })
                .catch(error => {
                    /* silently ignore polling errors to avoid toast spam */
                });
        }

        function updateActiveUsers(pageUsers) {
            // Update node data
            nodes.forEach(node => {
                const key = `page_${node.contentId}`;
                if (p");
                // After colours and counts are updated, animateOrbits reconciles the dots with the
                // new figures. If a node is selected and still on the map, only the active-user
                // number in the panel is refreshed, in place through its id, and the other details
                // stay as loaded. If the panel was never filled, the element is absent and nothing
                // is written.
                WriteLiteral(@"ageUsers[key] !== undefined) {
                    node.activeUsers = pageUsers[key];
                }
            });

            // Update visualization
            g.selectAll("".node circle.main-circle"")
                .style(""fill"", d => getNodeColor(getEffectiveActiveUsers(d)));

            g.selectAll("".node .user-count"")
                .text(d => getEffectiveActiveUsers(d));

            // Re-animate orbits with new counts
            animateOrbits();

            // Update details panel if a node is selected
            if (selectedNode) {
                const updatedNode = nodes.find(n => n.contentId === selectedNode.contentId);
                if (updatedNode) {
                    const activeUsersElement = document.getElementById('activeUsersValue');
                    if (activeUsersElement) {
                        activeUsersElement.textContent = updatedNode.activeUsers;
                    }
                }
            }
        }

        function dragstarted(event, d) {
            if (!event.active) simul");
                // At drag start, the simulation is reheated towards alpha 0.3, but only for the
                // first active gesture, and the node is pinned where it is. While dragging, the
                // pin follows the pointer. On release, the alpha target returns to 0 so the layout
                // cools, and non-root nodes are unpinned so they float back. The root, nodes[0],
                // keeps fx and fy at the drop point, so it stays wherever it was left. Reset view
                // animates the zoom back to the identity transform over 750ms without touching
                // node positions.
                WriteLiteral(@"ation.alphaTarget(0.3).restart();
            d.fx = d.x;
            d.fy = d.y;
        }

        function dragged(event, d) {
            d.fx = event.x;
            d.fy = event.y;
        }

        function dragended(event, d) {
            if (!event.active) simulation.alphaTarget(0);
            // Keep root fixed, allow others to float
            if (d !== nodes[0]) {
                d.fx = null;
                d.fy = null;
            }
        }

        // Controls
        document.getElementById('resetView').addEventListener('click', () => {
            svg.transition().duration(750).call(
                zoom.transform,
                d3.zoomIdentity
            );
        });

        // Fullscreen toggle
        document.getElementById('fullscreenBtn').addEventListener('click', () => {
            const container = document.querySelector('.livemap-container');
            const btn = document.getElementById('fullscreenBtn');
            
            if (container.classList.contains('fullsc");
                // Toggling swaps the CSS class and sets the button text to fixed English labels.
                // The 100ms delay gives the browser time to apply the new layout before the SVG
                // size is read. The centre force is then replaced with the new midpoint, and the
                // simulation is reheated gently at 0.3.
                WriteLiteral(@"reen')) {
                container.classList.remove('fullscreen');
                btn.textContent = 'Full Screen';
            } else {
                container.classList.add('fullscreen');
                btn.textContent = 'Exit Full Screen';
            }
            
            // Resize SVG after fullscreen toggle
            setTimeout(() => {
                const newWidth = svg.node().clientWidth;
                const newHeight = svg.node().clientHeight;
                
                // Recenter the graph
                if (simulation) {
                    simulation.force(""center"", d3.forceCenter(newWidth / 2, newHeight / 2));
                    simulation.alpha(0.3).restart();
                }
            }, 100);
        });

        // Exit fullscreen on Escape key
        document.addEventListener('keydown', (e) => {
            if (e.key === 'Escape') {
                const container = document.querySelector('.livemap-container');
                if (container.classList.contains('ful");
                // Escape removes the full-screen class and resets the button label. On unload, the
                // poll interval is cleared and the simulation is stopped.
                WriteLiteral(@"lscreen')) {
                    container.classList.remove('fullscreen');
                    document.getElementById('fullscreenBtn').textContent = 'Full Screen';
                }
            }
        });

        // Cleanup on unload
        window.addEventListener('beforeunload', () => {
            if (pollTimer) {
                clearInterval(pollTimer);
            }
            if (simulation) {
                simulation.stop();
            }
        });

        function showError(message) {
            const mapArea = document.querySelector('.map-area');
            const errorDiv = document.createElement('div');
            errorDiv.className = 'error-message';
            errorDiv.innerHTML = `<strong>Error:</strong> ${message}`;
            mapArea.insertBefore(errorDiv, mapArea.firstChild.nextSibling);
        }
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// Translate is injected into the page before it executes and supplies the localized labels
        /// in the markup above; the other injected helpers are the standard set each Razor view
        /// receives. default! only satisfies nullable analysis, because the values are set after
        /// construction.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public EPiServer.Framework.Localization.LocalizationService Translate { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalneTor.Optimizely.Connector.Models.LiveMapViewModel> Html { get; private set; } = default!;
    }
}
