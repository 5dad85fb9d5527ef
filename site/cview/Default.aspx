<%@ Page Language="C#" AutoEventWireup="false" Inherits="ms.aq.cview.BPDefault" %>
<html><head><title>Table plotter</title>
<script type="text/javascript">
// The plainest form of the script load_members.aspx and its panes call into (ptm, sm, ceb):
// the hidden frame "loader" loads a pane and its onload copies it here; selections and plots go
// through preview.aspx, whose plot is shown from plotstream.aspx.
var sel = {};
function loaded() { return document.getElementById('loader').contentWindow.document.body.innerHTML; }
function load(q) { document.getElementById('loader').src = 'load_members.aspx?' + q; }
function preview(q, done) {
  var r = new XMLHttpRequest();
  r.open('GET', 'preview.aspx?ptype=p1&agg=Count&' + q, true);
  r.onload = function () {
    var x = r.responseXML;
    function v(n) { return x.getElementsByTagName(n)[0].textContent; }
    document.getElementById('summary').innerHTML = v('tokens') + v('error');
    if (done) done(v('status'), v('ssid'));
  };
  r.send();
}
var ptm = {
  SetPlotType: function () { sel = {}; document.getElementById('p1').innerHTML = loaded(); },
  Plot: function () {
    preview('doplot=true&rez=1', function (status, ssid) {
      var i = document.getElementById('plot');
      if (status == '2') { i.src = 'plotstream.aspx?ssid=' + ssid; i.style.display = ''; }
    });
  }
};
var sm = {
  count: 0,
  Reset: function () { sm.count = 0; document.getElementById('series').innerHTML = ''; },
  SetSelected: function (prefix) { },
  AddSeries: function () { load('loadseries=1&prefix=p1s' + (sm.count + 1)); },
  SetNewSeries: function (prefix) { sm.count++; document.getElementById('series').insertAdjacentHTML('beforeend', loaded()); }
};
var ceb = {
  ReToggleAll: function () { },
  Toggle: function (prefix, uid) {
    if (sel[prefix]) document.getElementById(prefix + 's_' + sel[prefix]).style.fontWeight = '';
    sel[prefix] = sel[prefix] == uid ? null : uid;
    if (sel[prefix]) document.getElementById(prefix + 's_' + uid).style.fontWeight = 'bold';
    document.getElementById(prefix + '_title').textContent = sel[prefix] || 'No selection';
    preview('targ=' + encodeURIComponent(prefix) + '&rval=__EVERYTHING__' + (sel[prefix] ? '&val=' + encodeURIComponent(uid) : ''));
  }
};
</script></head><body>
<h1>Table plotter</h1>
<form method="get" action="Default.aspx">Table in your MyDB: <input name="tableName" value="<%: Session[BPTABLE] %>" />
<input type="submit" value="Choose" /></form>
<% if (Session[BPTABLE] != null) { %>
<p>Choose the range column and a column for each series, then plot.</p>
<div id="p1"></div>
<div id="series"></div>
<p><input type="button" value="Add series" onclick="sm.AddSeries()" /> <input type="button" value="Plot" onclick="ptm.Plot()" /></p>
<div id="summary"></div>
<img id="plot" alt="plot" style="display:none" />
<iframe id="loader" style="display:none" src="load_members.aspx?loadptype=1&amp;type=p1&amp;atab=<%: Server.UrlEncode((string)Session[BPTABLE]) %>"></iframe>
<% } %>
<p><a href="../groups.aspx">Groups</a></p>
</body></html>
