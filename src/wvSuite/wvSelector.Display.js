// wvSelector display: the links of the selector's list open their page here or in a new window.
function WindowNavigate(url) { window.location.href = url; }
function NewWindowNavigate(url) { window.open(url, '_blank'); }
function cancelEvent() { return false; }
