/*
 * Stand-in tracker served as container_{id}.js and ppas.js by the stand-in analytics server. It
 * runs the _ppas commands that the page pushed (settings first, then page views, events and goals) and
 * every later push, and sends each tracked action as a hit to the tracker URL (ppms.php).
 */
(function () {
  var state = { dimensions: {} }, queue = window._ppas || [];
  var visitor = localStorage.getItem('_ppas_id') || Math.random().toString(16).slice(2, 18);
  localStorage.setItem('_ppas_id', visitor);

  function send(params) {
    params.idsite = state.siteId; params._id = visitor; params.url = location.href;
    params.action_name = document.title; params.urlref = document.referrer;
    params.cdt = Math.floor(Date.now() / 1000);
    if (state.userId) params.uid = state.userId;
    for (var id in state.dimensions) params['dimension' + id] = state.dimensions[id];
    new Image().src = state.trackerUrl + '?' + new URLSearchParams(params).toString();
  }

  var commands = {
    setTrackerUrl: function (url) { state.trackerUrl = url; },
    setSiteId: function (id) { state.siteId = id; },
    setUserId: function (id) { state.userId = id; },
    setCustomDimensionValue: function (id, value) { state.dimensions[id] = value; },
    trackPageView: function () { send({}); },
    trackEvent: function (category, action, name, value) {
      send({ e_c: category, e_a: action, e_n: name || '', e_v: value === undefined ? '' : value });
    },
    trackGoal: function (id, revenue) { send({ idgoal: id, revenue: revenue === undefined ? '' : revenue }); },
    enableLinkTracking: function () {
      document.addEventListener('click', function (e) {
        var a = e.target.closest && e.target.closest('a[href]');
        if (!a) return;
        if (/\.(pdf|zip|docx?|xlsx?)$/i.test(a.pathname)) send({ download: a.href });
        else if (a.host !== location.host) send({ link: a.href });
      });
    }
  };

  function run(command) {
    var f = commands[command[0]];
    if (f) f.apply(null, command.slice(1));
  }

  queue.filter(function (c) { return /^set/.test(c[0]); }).forEach(run);
  queue.filter(function (c) { return !/^set/.test(c[0]); }).forEach(run);
  window._ppas = { push: run };
})();
