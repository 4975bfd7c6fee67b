/*
 * Settings for the grid part, serialized as a data contract with three members: the page part, the
 * section title and the simple-mode flag. GetCurrentParameterValues passes them to the content
 * system and fills defaults for empty values. ConfigureAtomProperty sets how each one appears in
 * the editor.
 */
namespace IXREMEX.wvMultiInstance_Grid
{
	using System;
	using System.Runtime.Serialization;

	using Asi.Business.ContentManagement;
	using McGladrey.Library;

/// <summary>
/// The wvMultiInstance_Grid CommonPart
/// </summary>
/// <remarks>
/// CommonPart is part of IXREMEX 20.2
/// </remarks>
[DataContract(
     Name = "CommonClass",
     Namespace = "http://schemas.vendor.example/2010/07/DataContracts/wvMultiInstance/Grid")]
public class CommonClass : iPartCommonBase
{

#region Constructors

	public CommonClass()
	{
		Log.WriteLog(LogLevel.Debug, "Instantiating new wvMultiInstance_Grid with default constructor.");
	}

	public CommonClass(Guid contentKey) : base(contentKey)
	{
		Log.WriteLog(LogLevel.Debug, "Instantiating new wvMultiInstance_Grid for ContentKey {0}", contentKey);
	}

	public override Guid ContentTypeKey
	{
		// Each read builds the same fixed key that identifies this content type.
		get => new Guid("c137493c-9c80-4415-8cc7-81fef0cdd2ad");
	}

#endregion

#region Common Part

public static string ProductKeyword => "wvMultiInstance";

[DataMember(Name = "PagePart")]
public string PagePart { get; set; }

[DataMember(Name = "SectionTitle")]
public string SectionTitle { get; set; }

[DataMember(Name = "SimpleMode")]
public bool SimpleMode { get; set; }

public override global::Asi.Business.ContentManagement.ContentType.ContentParameterCollection GetCurrentParameterValues()
{
	global::Asi.Business.ContentManagement.ContentType.ContentParameterCollection parameters = base.GetCurrentParameterValues();
	// A null page part is passed on as an empty string, not null.
	parameters.Add("PagePart", PagePart ?? string.Empty);
	// A null or empty title becomes the default pattern "Items for {0}", where {0} is filled with
	// the selected record's name.
	parameters.Add("SectionTitle", SectionTitle.IsNullOrEmpty() ? "Items for {0}" : SectionTitle);
	parameters.Add("SimpleMode", this.SimpleMode);
	return parameters;
}

public override void ConfigureAtomProperty(global::Asi.Atom.AtomProperty ap)
{
	base.ConfigureAtomProperty(ap);
	// Property names not matched here keep whatever the base call configured.
	switch (ap.Name)
	{
		case "PagePart":
			ap.Caption = "PagePart to display here";
			ap.Required = true;
			ap.HIControlType = global::Asi.Atom.AtomHIControlType.Dropdown;
			// The dropdown choices come from the configuration cache's list of known page parts.
			ap.ValueList = IXREMEX.wvSuite.Models.ConfigurationCache.KnownPageParts(false, true, true);
			break;
		case "SectionTitle":
			ap.Caption = "Section Title";
			ap.Required = false;
			ap.HIControlType = global::Asi.Atom.AtomHIControlType.Expression;
			ap.ToolTip = "Include {0} where you want the name of the selected record to appear (optional).";
			break;
		case "SimpleMode":
			ap.Caption = "Simple Mode";
			ap.Required = false;
			ap.HIControlType = global::Asi.Atom.AtomHIControlType.Boolean;
			ap.ToolTip = "Simple mode edits all rows without filtering.  See help for more information.";
			break;
	}
}
#endregion
}
}
