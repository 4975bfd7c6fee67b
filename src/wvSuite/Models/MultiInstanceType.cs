/*
 * Layouts for repeated entries; PagePartInfo stores one as its TableType.
 */
namespace IXREMEX.wvSuite.Models
{
   public enum MultiInstanceType
   {
      None = 0,
      Simple = 1,
      Expanded = 2,
      Grid = 3,
   }
}
