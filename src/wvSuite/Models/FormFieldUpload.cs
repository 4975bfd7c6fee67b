/*
 * Renders a file attachment field whose stored value is the sequence number of an Activity row of
 * the type named by FieldConfiguration.ValidationTable. GenerateValueControl builds nested divs
 * and asks GetHyperLink for a link to the file recorded on that row. It then shows either that
 * link or EmptyMessage. In edit mode it adds a second cell holding a Telerik async upload and a
 * drop zone div. ReadOnlyFormat ignores the value and returns EmptyMessage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle upload control interactions.
    /// </summary>
    public class FormFieldUpload : FormField
    {
        /// <summary>
        /// Return the control associated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            var activityType = FieldConfiguration.ValidationTable;
            // The value is read as an int with 0 as the default, and GetHyperLink treats zero or
            // less as no attachment.
            var activitySeqn = Transform.ToType(fieldValueObject, 0);

            // The three nested divs form a table, row and cell layout, and each one carries the
            // field name with its own prefix as both ID and class.
            var tableDiv = new HtmlGenericControl("div");
            tableDiv.ID = "tbl_" + FieldConfiguration.FieldName;
            tableDiv.Attributes.Add("class", "tbl_" + FieldConfiguration.FieldName);

            var rowDiv = new HtmlGenericControl("div");
            rowDiv.ID = "tr_" + FieldConfiguration.FieldName;
            rowDiv.Attributes.Add("class", "tr_" + FieldConfiguration.FieldName);
            tableDiv.Controls.Add(rowDiv);

            var linkDiv = new HtmlGenericControl("div");
            linkDiv.ID = "tcLink_" + FieldConfiguration.FieldName;
            linkDiv.Attributes.Add("class", "tcLink_" + FieldConfiguration.FieldName);
            rowDiv.Controls.Add(linkDiv);

            var hLink = GetHyperLink(activitySeqn, FieldConfiguration.FieldName, activityType);

            if (hLink != null)
            {
                // In read-only mode this label takes the field name as its ID; in edit mode the
                // upload control below takes that ID, so the label gets a prefix to keep the IDs
                // distinct.
                using (var label = new Label
                {
                    ID = readOnly ? FieldConfiguration.FieldName : "lblExisting_" + FieldConfiguration.FieldName,
                    Text = "Existing file: "
                })
                {
                    linkDiv.Controls.Add(label);
                }

                linkDiv.Controls.Add(hLink);
            }
            else
            {
                // The same ID rule applies to the empty-state label.
                using (var labelEmpty = new Label
                {
                    ID = readOnly ? FieldConfiguration.FieldName : "lblEmpty_" + FieldConfiguration.FieldName,
                    Text = EmptyMessage
                })
                {
                    linkDiv.Controls.Add(labelEmpty);
                }
            }

            if (!readOnly)
            {
                var uploadDiv = new HtmlGenericControl("div");
                uploadDiv.ID = "tcUpload_" + FieldConfiguration.FieldName;
                uploadDiv.Attributes.Add("class", "tcUpload_" + FieldConfiguration.FieldName);
                // data-existing is "2" for any positive sequence number and the number itself
                // otherwise, so 37 gives "2", 0 gives "0" and -1 gives "-1".
                uploadDiv.Attributes.Add("data-existing", activitySeqn > 0 ? "2" : activitySeqn.ToString());
                rowDiv.Controls.Add(uploadDiv);

                // The caption reads Replacement File when a link to an existing file was found,
                // and New File otherwise.
                using (var lblNew = new Label
                {
                    ID = "lblNewRet_" + FieldConfiguration.FieldName,
                    Text = hLink == null ? "New File" : "Replacement File"
                })
                {
                    uploadDiv.Controls.Add(lblNew);
                }

                // Only one file can be picked. DropZones points at the dragDiv added below through
                // its ID, and the two OnClient names are JavaScript functions the page must
                // define.
                using (var asyncUpload = new RadAsyncUpload
                {
                    ID = FieldConfiguration.FieldName,
                    RenderMode = RenderMode.Lightweight,
                    MaxFileInputsCount = 1,
                    MultipleFileSelection = AsyncUpload.MultipleFileSelection.Disabled,
                    DropZones = new[] { "#FileDropZone_" + FieldConfiguration.FieldName },
                    OnClientFilesUploaded = "AsyncUploadFileUploaded",
                    OnClientFileUploadRemoved = "AsyncUploadFileUploadRemoved",
                    TabIndex = 0
                })
                {
                    asyncUpload.Localization.Select = "Browse...";
                    asyncUpload.Localization.DropZone = "Drop file here";
                    uploadDiv.Controls.Add(asyncUpload);
                }

                using (var dragDiv = new HtmlGenericControl("div"))
                {
                    dragDiv.ID = "FileDropZone_" + FieldConfiguration.FieldName;
                    dragDiv.InnerText = "Drag and drop file here";
                    dragDiv.Attributes.Add("class", "FileDropZone_" + FieldConfiguration.FieldName);
                    uploadDiv.Controls.Add(dragDiv);
                }
            }

            // Only the outer div is attached to the container; every other control reaches the
            // page through it.
            container.Controls.Add(tableDiv);

            return null;
        }

        /// <summary>
        /// Display the value as read-only by itself.
        /// </summary>
        /// <param name="fieldValueObject">Object</param>
        /// <returns>Read Only Display</returns>
        public override string ReadOnlyFormat(object fieldValueObject)
        {
            return EmptyMessage;
        }

        private static HyperLink GetHyperLink(int activitySeqn, string fieldName, string activityType)
        {
            // Returns null for a non-positive sequence number, a missing row, an empty path or any
            // failure, and each null makes the caller show EmptyMessage.
            if (activitySeqn <= 0)
            {
                return null;
            }

            try
            {
                // The parameters carry the sequence number and the activity type, the latter as
                // VarChar of length 10.
                var parms = new[]
                {
                    MData.NewSqlParameter("@pagekey", SqlDbType.Int, activitySeqn, ParameterDirection.Input, false, 0, 0),
                    MData.NewSqlParameter("@ActivityType", SqlDbType.VarChar, 10, activityType, ParameterDirection.Input, false),
                };

                const string SQL = @"
                                        select UF_2, UF_3
                                        from dbo.Activity
	                                    where SEQN = @pagekey and ACTIVITY_TYPE = @ActivityType;";
                using (var dt = MData.ReadQuery(SQL, CommandType.Text, parms))
                {
                    if (dt.Rows.Count <= 0)
                    {
                        return null;
                    }

                    DataRow row = dt.Rows[0];

                    // UF_3 holds the link target and UF_2 the displayed file name, each read as a
                    // string with 255 passed along.
                    string filePath = Transform.ColumnToType(row, "UF_3", string.Empty, 255);

                    if (filePath.IsNullOrEmpty())
                    {
                        return null;
                    }

                    string fileName = Transform.ColumnToType(row, "UF_2", string.Empty, 255);

                    // The file name is HTML-encoded for the link text, and the link opens in a new
                    // window.
                    return new HyperLink
                    {
                        ID = fieldName + "_wvSuiteUploadLink",
                        Text = AntiXssEncoder.HtmlEncode(fileName, true),
                        NavigateUrl = filePath,
                        ToolTip = "Click to Review " + fileName,
                        Target = "_blank"
                    };
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the message only and turned into a null link, so a failed
                // lookup leaves the form rendering with EmptyMessage.
                Log.WriteLog(LogLevel.Error, "Error Retrieving Upload Attachment Data: {0}", ex.Message);
                return null;
            }
        }
    }
}
