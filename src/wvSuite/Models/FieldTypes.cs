/*
 * Declares two enumerations, for form field kinds and for field validation kinds, each beginning
 * with Undefined.
 */
namespace IXREMEX.wvSuite.Models {
	public enum FieldTypes {
		Undefined,
		Text,
		SingleSelect,
		MultiSelect,
		Checkbox,
		DateTime,
		Date,
		Time,
		Upload,
		Number,
		Int,
		Money,
		FindId,
		Calculation
	}

	public enum ValidationTypes {
		Undefined,
		FINDID,
		GENTABLE,
		SQLFUNCTION,
		UPLOAD
	}
}
