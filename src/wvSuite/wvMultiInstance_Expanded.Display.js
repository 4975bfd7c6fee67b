// wvMultiInstance_Expanded: client handlers named by the upload fields (OnClientFilesUploaded,
// OnClientFileUploadRemoved). The upload's box marks whether it now holds a file.
function AsyncUploadFileUploaded(sender, args) {
    var box = jQuery(sender.get_element ? sender.get_element() : sender).closest("[data-existing]");
    if (box.attr("data-wvPrevious") === undefined) { box.attr("data-wvPrevious", box.attr("data-existing")); }
    box.attr("data-existing", "1");
}

function AsyncUploadFileUploadRemoved(sender, args) {
    var box = jQuery(sender.get_element ? sender.get_element() : sender).closest("[data-existing]");
    box.attr("data-existing", box.attr("data-wvPrevious") || "0");
}
