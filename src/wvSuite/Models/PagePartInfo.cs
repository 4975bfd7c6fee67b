/*
 * Groups a page part's table name, instance layout, post-save procedure and edit types.
 */
namespace IXREMEX.wvSuite.Models
{
   public struct PagePartInfo
   {
      public string TableName;
      public MultiInstanceType TableType;
      public string PostSaveProcedure;
      public string EditTypes;
   }
}
