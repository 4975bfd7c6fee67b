/*
 * Loads the field prompts and upload keywords for one product type, by PROD_TYPE, in the
 * constructor. If no row matches, every property stays null. If several match, the last row read
 * wins.
 */
using System.Data;
using System.Data.SqlClient;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models {
    public class ProductType {
        private const string QryLoadSummary = "\r\nselect SUBTYPE_PROMPT,\r\n\t\tDESCRIPTION_PROMPT,\r\n\t\tSOURCE_PROMPT,\r\n\t\tUF_1_PROMPT,\r\n\t\tUF_2_PROMPT,\r\n\t\tUF_6_PROMPT,\r\n\t\tUF_7_PROMPT,\r\n\t\tACCESS_KEYWORDS\r\n\tfrom dbo.Product_Type\r\n\twhere PROD_TYPE = @ActivityType;";

        public string SubtypePrompt { get; }
        public string DescriptionPrompt { get; }
        public string SourcePrompt { get; }
        public string Uf1Prompt { get; }
        public string Uf2Prompt { get; }
        public string Uf6Prompt { get; }
        public string Uf7Prompt { get; }
        public string UploadKeywords { get; }


        public ProductType(string activityType) {
            // The type is sent as varchar(10).
            SqlParameter[] parameters = {
                MData.NewSqlParameter("@ActivityType", SqlDbType.VarChar, 10, activityType, ParameterDirection.Input, false)
            };
            using (DataTable results = MData.ReadQuery(QryLoadSummary, CommandType.Text, parameters)) {
                // Each row overwrites the properties, so only the last row's values remain.
                foreach (DataRow row in results.Rows) {
                    SubtypePrompt = row.ColumnToType("SUBTYPE_PROMPT", "", 15);
                    DescriptionPrompt = row.ColumnToType("DESCRIPTION_PROMPT", "", 15);
                    SourcePrompt = row.ColumnToType("SOURCE_PROMPT", "", 15);
                    Uf1Prompt = row.ColumnToType("UF_1_PROMPT", "", 15);
                    Uf2Prompt = row.ColumnToType("UF_2_PROMPT", "", 15);
                    Uf6Prompt = row.ColumnToType("UF_6_PROMPT", "", 15);
                    Uf7Prompt = row.ColumnToType("UF_7_PROMPT", "", 15);
                    UploadKeywords = row.ColumnToType("ACCESS_KEYWORDS", "", 255);
                }
            }
            // Logs the keywords that were loaded; when no row was found they are null.
            Log.WriteLog(LogLevel.Debug, "Loaded activity type ({0}), keywords {1}", activityType, UploadKeywords);
        }
    }
}
