/*
 * Numbered kinds of page field; Undefined is zero, the value an unset field of this type holds.
 */
namespace IXREMEX.wvSuite.Models
{
   public enum FieldType
   {
      Undefined = 0,
      Text = 1,
      SingleSelect = 2,
      MultiSelect = 3,
      Checkbox = 4,
      DateTime = 5,
      Date = 6,
      Time = 7,
      Upload = 8,
      Number = 9,
      Int = 10,
      Money = 11,
      FindId = 12,
      Calculation = 13,
   }
}
