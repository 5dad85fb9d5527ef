// The test runner's page script: each test runs in its hidden frame (ZTestBuf.aspx), which reports back
// through updateTest; "Run all groups" runs them on the server in the frame zrun, which reports each group
// through updateGlobal with its own group ids, in page order.
var zgids = [];

function runTest(tid) {
	updateTest(tid, 'Running', '');
	frames['tf_' + tid].location = 'ZTestBuf.aspx?tid=' + tid;
}

function updateTest(tid, status, message) {
	var s = document.getElementById('s_' + tid);
	s.className = status;
	s.innerHTML = status;
	document.getElementById('m_' + tid).innerHTML = message;
	document.getElementById('md_' + tid).innerHTML = message;
}

function updateGlobal(gid, status) {
	if (zgids.indexOf(gid) < 0) zgids.push(gid);
	document.getElementsByTagName('h3')[zgids.indexOf(gid)].className = status;
}

function zerror(message) {
	showError(message);
}

function showError(message) {
	document.getElementById('zerror').innerHTML = message;
}

var znode = null;

function showZNode(anchor, node) {
	hideZNode();
	var a = document.getElementById(anchor).getBoundingClientRect();
	znode = document.getElementById(node);
	if (znode.innerHTML == '') { znode = null; return; }
	znode.style.left = (a.left + window.scrollX) + 'px';
	znode.style.top = (a.bottom + window.scrollY) + 'px';
	znode.style.display = 'block';
}

function hideZNode() {
	if (znode != null) znode.style.display = 'none';
	znode = null;
}
