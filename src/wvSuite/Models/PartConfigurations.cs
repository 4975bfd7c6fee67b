/*
 * Holds one empty-value message per field kind: free-form, single lookup, multi lookup, lookup ID,
 * date and upload.
 */
namespace IXREMEX.wvSuite.Models
{
   public struct PartConfigurations
   {
      public string EmptyMessageFreeForm;
      public string EmptyMessageLookupSingle;
      public string EmptyMessageLookupMulti;
      public string EmptyMessageLookupId;
      public string EmptyMessageDate;
      public string EmptyMessageUpload;
   }
}
