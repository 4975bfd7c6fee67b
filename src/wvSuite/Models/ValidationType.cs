/*
 * Validation kinds; Undefined is zero, the value an unset field holds.
 */
namespace IXREMEX.wvSuite.Models
{
   public enum ValidationType
   {
      Undefined = 0,
      FINDID = 1,
      GENTABLE = 2,
      SQLFUNCTION = 3,
      UPLOAD = 4,
   }
}
