/*
 * Creates or updates iMIS activity records for uploaded files, logs iBO validation and save
 * errors, and builds the search controls for a field's IQA folder. AddOrUpdateActivity and
 * LogIboErrors go together: every Validate and Save call is followed by LogIboErrors, which only
 * logs and never stops the next step. AddSearchOptionsAndParameters fills a combo box from the
 * folder's queries. It then calls DocumentsInFolder to add one hidden parameter sheet per readable
 * query document, all wired to the caller's change handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Asi.Business;
using Asi.Business.Common;
using Asi.iBO;
using Asi.iBO.ContactManagement;
using Asi.iBO.Errors;
using Asi.QueryBuilder;
using Asi.Security;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models {
    public static class ImisObjects {
        /// <summary>
        /// Add a new or update an existing imis activity per the parameters given.
        /// </summary>
        /// <param name="selectedId"></param>
        /// <param name="activityType"></param>
        /// <param name="originalFilename"></param>
        /// <param name="safeFilename"></param>
        /// <param name="virtualPath"></param>
        /// <param name="activityKey">0 for new, else the activity key of an existing document to update.</param>
        /// <param name="selector">A NEWxxxxx type value.</param>
        /// <returns></returns>
        public static int AddOrUpdateActivity(string selectedId, string activityType, string originalFilename,
            string safeFilename, string virtualPath, int activityKey, string selector) {

            // Stays 0 if an exception is thrown, so callers get 0 both for a failure and for a
            // missing key.
            int newActivity = 0;
            try {
                string message;
                IiMISUser iBoCnx = IMIS.GetIboConnection(out message);
                ContactDetails contact = ContactDetails.GetContact(selectedId, false);
                // Zero or any negative key takes the create branch; a positive key loads and
                // overwrites that activity's file fields.
                if (activityKey <= 0) {
                    // add a new activity
                    CActivity iboActivity = new CActivity(iBoCnx, activityType, selectedId) {
                        TransactionDate = DateTime.Today,
                        UserField2 = originalFilename,
                        UserField3 = virtualPath + "/" + safeFilename,
                        UserField7 = DateTime.Today,
                        OtherContactId = IMIS.GetLoggedInID(),
                        CustomerTypeCode = contact.MemberType,
                        InstituteContactId = contact.CompanyId,
                        PayMethod = selector
                    };
                    // Save runs even when Validate reported errors, because LogIboErrors only
                    // writes them to the log.
                    iboActivity.Validate();
                    LogIboErrors("Helper.newActivity.Validate", iboActivity);
                    iboActivity.Save();
                    LogIboErrors("Helper.newActivity.Save", iboActivity);

                    // The sequence number is read after Save, so for a new activity it is the key
                    // assigned by the save.
                    newActivity = iboActivity.SequenceNumber;
                } else {
                    // update existing activity
                    CActivity iboActivity = new CActivity(iBoCnx, activityKey) {
                        UserField2 = originalFilename,
                        UserField3 = virtualPath + "/" + safeFilename,
                        UserField7 = DateTime.Today
                    };
                    iboActivity.Validate();
                    LogIboErrors("Helper.updActivity.Validate", iboActivity);
                    iboActivity.Save();
                    LogIboErrors("Helper.updActivity.Save", iboActivity);

                    newActivity = iboActivity.SequenceNumber;
                }
            }
            catch (Exception ex) {
                // Only the exception message is logged, and the method falls through to return 0.
                Log.WriteLog(LogLevel.Error, "Error creating/updating Activity: {0}", ex.Message);
            }
            return newActivity;
        }


        /// <summary>
        /// With no errors it writes one Debug line and returns. Otherwise it builds a single
        /// multi-line Error entry: a header with the count, then two lines per error. For example,
        /// three errors give seven lines.
        /// </summary>
        public static void LogIboErrors(string entityName, iboBase entity) {
            if (entity.Errors.ErrorCount == 0) {
                Log.WriteLog(LogLevel.Debug, "{0}: No iBO errors detected", entityName);
                return;
            }

            StringBuilder log = new StringBuilder();
            log.AppendLineFormat("{0}: iBO errors found:  {1}", entityName, entity.Errors.ErrorCount);
            foreach (CError item in entity.Errors) {
                log.AppendLineFormat("    Number {0}, Category {1}, Method {2}, Location {3}", item.Number, item.Category, item.Method, item.Location);
                log.AppendLineFormat("    Message {0}", item.Message);
            }
            Log.WriteLog(LogLevel.Error, log.ToString());
        }


        /// <summary>
        /// Takes the organization key from the current request's principal, so it needs an
        /// authenticated app identity.
        /// </summary>
        public static Guid GetOrganizationKey() {
            return AppPrincipal.CurrentPrincipal.AppIdentity.OrganizationKey;
        }


        public static Document[] DocumentsInFolder(string iqaFolder) {
            var organizationKey = GetOrganizationKey();
            // Limits the folder listing to active documents of type code IQD.
            var filter = new List<BusinessFilter>() {
                new BusinessFilter("DocumentTypeCode", ComparisonType.Equal, "IQD"),
                new BusinessFilter("DocumentStatusCode", ComparisonType.Equal, DocumentStatus.Active)
            };

            return DocumentController.DocumentsInFolder(iqaFolder, organizationKey, true, "Name", new BusinessContainer(), filter.ToArray());
        }


        /// <summary>
        /// Adds controls to pan in this order: a label, the search-type combo box, then the
        /// parameter sheets. The combo box is returned so the caller can read the selection.
        /// </summary>
        public static RadComboBox AddSearchOptionsAndParameters(FieldConfig fieldConfig, string iqaFolder, Panel pan,
            ParameterSheetChangedEventHandler parameterChangedDelegate) {

            Label searchTypesPrompt = new Label() {
                Text = "Search Types",
                CssClass = "formField"
            };
            pan.Controls.Add(searchTypesPrompt);

            RadComboBox cbSearchTypes = new RadComboBox() {
                ID = fieldConfig.FieldName + "_wvSuiteSearchTypes",
                AutoPostBack = true,
                CssClass = "wvSearchTypes",
                EnableViewState = true,
                AllowCustomText = false,
                NoWrap = false,
                Enabled = true
            };
            cbSearchTypes.Items.Clear();
            // Each item shows the query name and holds its Guid as text, so the selected value
            // must be parsed back to a Guid.
            cbSearchTypes.Items.AddRange(ComboBoxItems(IQA.QueriesInFolder(iqaFolder)));
            pan.Controls.Add(cbSearchTypes);

            // Parameter sheets are only created when the folder lists at least one query.
            if (cbSearchTypes.Items.Count > 0) {
                // correlate query parameter sheets.
                int count = 0;
                // The combo items and the sheets come from two separate listings of the folder, so
                // an item's position only lines up with a sheet index if both listings return the
                // same documents in the same order.
                foreach (Document doc in DocumentsInFolder(iqaFolder)) {
                    if (!doc.HasPermission(AclPermissionType.Read)) {
                        continue;
                    }
                    // count only grows for readable documents, so sheets are numbered without
                    // gaps. For example, if the second of three documents is unreadable, the
                    // sheets are FieldName__Sheet0 and FieldName__Sheet1.
                    string parameterId = string.Format("{0}__Sheet{1}", fieldConfig.FieldName, count);
                    ParameterSheet2 paramSheet = new ParameterSheet2 {
                        ID = parameterId,
                        Query = Query.NewQuery(doc),
                        Enabled = false,
                        Visible = false
                    };
                    // Every sheet shares the same handler, so the handler must tell sheets apart
                    // by the sender.
                    paramSheet.ParametersChanged += parameterChangedDelegate;
                    pan.Controls.Add(paramSheet);
                    count++;
                }
            }
            return cbSearchTypes;
        }


        /// <summary>
        /// Maps each entry to an item with the value as text and the Guid as item value; an empty
        /// dictionary gives an empty list.
        /// </summary>
        private static IEnumerable<RadComboBoxItem> ComboBoxItems(Dictionary<Guid, string> items) {
            List<RadComboBoxItem> comboItems = new List<RadComboBoxItem>();
            foreach (var item in items) {
                comboItems.Add(new RadComboBoxItem(item.Value, item.Key.ToString()));
            }
            return comboItems;
        }
    }
}
