// wvFileUpload display: the part's confirmations are written inline by its code-behind, so the
// page needs no script of its own here.
