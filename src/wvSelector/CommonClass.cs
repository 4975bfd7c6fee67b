/*
 * Defines the stored settings of a selector content item and how they appear in the content
 * editor. Each setting is a serialized data member. GetCurrentParameterValues copies the settings
 * into the content parameter collection, turning null strings into empty ones and a blank title
 * into a default. ConfigureAtomProperty matches each setting by name and gives it a caption, an
 * editor control, a tooltip and, for lookups, its choices or starting folder. The same name
 * strings serve as data member names, parameter keys and case labels, so renaming a setting means
 * changing all three together.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Asi.Atom;
using Asi.Web.UI;
using Asi.Web.UI.WebControls;
using Asi.Business.Common;
using Asi.Business.ContentManagement;
using ContentType = Asi.Business.ContentManagement.ContentType;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;

[assembly: System.Reflection.AssemblyVersion("20.2.0.0")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("8.6.2015.1")]

namespace IXREMEX.wvSelector
{
	/// <summary>
	/// The contract name and namespace identify serialized instances; changing either stops
	/// previously stored settings from matching this class when they are read back.
	/// </summary>
	[DataContract(Name="CommonClass", Namespace="http://schemas.vendor.example/2010/07/DataContracts/wvSelector")]
	public class CommonClass : iPartCommonBase
	{
        /// <summary>
        /// Parameterless constructor, used when no content key is supplied; it only writes a debug
        /// log entry.
        /// </summary>
        public CommonClass()
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvSelector with default constructor.");
        }

        /// <summary>
        /// Passes the content key to the base class and logs it, so the debug log shows which
        /// content item each instance was built for.
        /// </summary>
        public CommonClass(Guid contentKey) : base (contentKey)
        {
            Log.WriteLog(LogLevel.Debug, 
                "Instantiating new wvSelector for ContentKey {0}", 
                contentKey);
        }

        // Whenever possible, use a hard-coded ContentTypeKey.
        public override Guid ContentTypeKey
        {
            // Returns the same fixed key on every call, building a new Guid from the literal each
            // time.
            get { return new Guid("49db2841-f350-4568-ae0f-468319fc9073"); }
        }
        public static string ProductKeyword { get { return "wvUtility"; } }

        /// <summary>
        /// The displayed title of the page / selector, assembled from query fields if {0} appears.
        /// </summary>
        [DataMember(Name = "SectionTitle")]
        public string SectionTitle { get; set; }

        /// <summary>
        /// Content appearing above the selector instructing the user what to do
        /// </summary>
        [DataMember(Name = "Instructions")]
        public string Instructions { get; set; }

        /// <summary>
        /// Its editor offers the list from ConfigurationCache.KnownPageCodes(false), and its
        /// tooltip ties it to a selector placed under another selector.
        /// </summary>
        [DataMember(Name = "CurrentPageCode")]
        public string CurrentPageCode { get; set; }

        [DataMember(Name = "LockWithParent")]
        public bool LockWithParent { get; set; }

        [DataMember(Name = "TargetPage")]
        public string TargetPage { get; set; }

        /// <summary>
        /// Required in the editor; its choices come from KnownPageCodes(true), where
        /// CurrentPageCode passes false.
        /// </summary>
        [DataMember(Name = "ChildPageType")]
        public string ChildPageType { get; set; }

        [DataMember(Name = "IncludeIdOnUrl")]
        public bool IncludeIdOnUrl { get; set; }

        [DataMember(Name = "AllowAdd")]
        public bool AllowAdd { get; set; }

        [DataMember(Name = "AddTooltip")]
        public string AddTooltip { get; set; }

        [DataMember(Name = "UserAssignSelector")]
        public bool UserAssignSelector { get; set; }

        [DataMember(Name = "EnableLogging")]
        public bool EnableLogging { get; set; }

        /// <summary>
        /// Zero, the int default, is described in the editor tooltip as no limit; nothing in this
        /// class compares it with MaxUnprivilege.
        /// </summary>
        [DataMember(Name = "MaxPrivilege")]
        public int MaxPrivilege { get; set; }

        [DataMember(Name = "MaxUnprivilege")]
        public int MaxUnprivilege { get; set; }

        /// <summary>
        /// Message text that the editor labels as shown when either item limit blocks the Create
        /// New button.
        /// </summary>
        [DataMember(Name = "MaxItemsText")]
        public string MaxItemsText { get; set; }

        /// <summary>
        /// Holds a document path picked through a document lookup, whose browsing starts in the
        /// first of three folders that is found.
        /// </summary>
        [DataMember(Name = "IQAQuery")]
        public string IQAQuery { get; set; }

        [DataMember(Name = "ColumnFormats")]
        public string ColumnFormats { get; set; }

        [DataMember(Name = "IQASettings")]
        public string IQASettings { get; set; }

        [DataMember(Name = "NavigationURLs")]
        public string NavigationURLs { get; set; }

        [DataMember(Name = "FilterColumns")]
        public string FilterColumns { get; set; }

        #region "Methods to create Content Type parameters"
        /// <summary>
        /// Starts from the base class collection and appends one entry per setting. A title for
        /// which IsNullOrEmpty holds becomes "Items for {0}", so a blank title still has a place
        /// for the selected record's name: null gives "Items for {0}", while "Orders" stays
        /// "Orders".
        /// </summary>
        public override ContentType.ContentParameterCollection GetCurrentParameterValues()
        {
            // Get the basic parameters from the base
            var parms = base.GetCurrentParameterValues();
            
            // Add any additional parameters
			parms.Add("SectionTitle", this.SectionTitle.IsNullOrEmpty() ? "Items for {0}" : this.SectionTitle);
			// Null strings are written as String.Empty, so none of these string keys receives a
			// null value.
			parms.Add("Instructions", this.Instructions ?? String.Empty);
			parms.Add("IQAQuery", this.IQAQuery ?? String.Empty);
			parms.Add("IQASettings", this.IQASettings ?? String.Empty);
			parms.Add("NavigationURLs", this.NavigationURLs ?? String.Empty);
			parms.Add("ColumnFormats", this.ColumnFormats ?? String.Empty);
			parms.Add("FilterColumns", this.FilterColumns ?? String.Empty);
            // Booleans and integers cannot be null and go in unchanged; an unset MaxPrivilege is
            // added as 0.
            parms.Add("AllowAdd", this.AllowAdd);
            parms.Add("AddTooltip", this.AddTooltip ?? String.Empty);
            parms.Add("TargetPage", this.TargetPage ?? String.Empty);
            parms.Add("ChildPageType", this.ChildPageType ?? String.Empty);
            parms.Add("IncludeIdOnUrl", this.IncludeIdOnUrl);
            parms.Add("UserAssignSelector", this.UserAssignSelector);
			parms.Add("CurrentPageCode", this.CurrentPageCode ?? String.Empty);
            parms.Add("LockWithParent", this.LockWithParent);
            parms.Add("EnableLogging", this.EnableLogging);
            parms.Add("MaxUnprivilege", this.MaxUnprivilege);
            parms.Add("MaxPrivilege", this.MaxPrivilege);
            parms.Add("MaxItemsText", this.MaxItemsText ?? String.Empty);

            // Return the collection of parms
            return parms;
        }

        // This method handles the visual design properties of the atoms in Design Studio
		public override void ConfigureAtomProperty(AtomProperty ap)
		{
			// The base configuration runs first, so any value assigned in the cases below replaces
			// what the base set for the same property.
			base.ConfigureAtomProperty(ap);
			
			switch (ap.Name)
			{
				case "SectionTitle":
					ap.Caption = "Section title";
					ap.HIControlType = AtomHIControlType.Text;
					ap.ToolTip = "Include {0} where you want the name of the selected record to appear (optional).";
					break;
				case "Instructions":
					ap.Caption = "Instructions";
					ap.HIControlType = AtomHIControlType.RichText;
					break;
				case "CurrentPageCode":
					ap.Caption = "PageCode for this page";
					ap.Required = false;
                    ap.HIControlType = AtomHIControlType.List;
					ap.ToolTip = "(if child of another selector)";
					// Choices are read from the cache each time the property is configured, so
					// only codes the cache knows at that moment are offered.
					ap.ValueList = ConfigurationCache.KnownPageCodes(false);
					break;
				case "LockWithParent":
					ap.Caption = "Lock with parent page";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.Boolean;
					ap.ToolTip = "(if child of another selector)";
					break;
				case "TargetPage":
					ap.Caption = "Target URL for detail of found records";
					// TargetPage, ChildPageType and IQAQuery are the only settings marked Required
					// true here.
					ap.Required = true;
					ap.HIControlType = AtomHIControlType.Text;
					break;
				case "ChildPageType":
					ap.Caption = "Child page type";
					ap.Required = true;
                    ap.HIControlType = AtomHIControlType.List;
					ap.ValueList = ConfigurationCache.KnownPageCodes(true);
					break;
				case "IncludeIdOnUrl":
					ap.Caption = "Include ID on URL";
					ap.HIControlType = AtomHIControlType.Boolean;
					break;
				case "AllowAdd":
					ap.Caption = "Allow \"Create New\" button";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.Boolean;
					break;
                case "UserAssignSelector":
                    ap.Caption = "User-assigned selector";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.Boolean;
                    break;
				case "AddTooltip":
					ap.Caption = "Tooltip on \"Create New\" button";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.Text;
					break;
				case "EnableLogging":
					ap.Caption = "Log changes";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.Boolean;
					break;
				case "MaxPrivilege":
					ap.Caption = "Maximum unclosed items";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.SmallNumber;
					// The tooltip states the rule between the two limits; the value itself is
					// accepted as entered.
					ap.ToolTip = "Must be greater than or equal to the limit on unsubmitted items, or zero for no limit";
					break;
				case "MaxUnprivilege":
					ap.Caption = "Maximum unsubmitted items";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.SmallNumber;
					ap.ToolTip = "Zero for no limit";
					break;
				case "MaxItemsText":
					ap.Caption = "Message when maximum unclosed or maximum unsubmitted items prevents \"Create New\"";
					ap.Required = false;
					ap.HIControlType = AtomHIControlType.Text;
					break;
                case "IQAQuery":
                    ap.Caption = "Source IQA query";
                    ap.Required = true;
                    ap.ToolTip = "Enter the exact path to the IQA query, or use 'select' link to choose using document explorer.<br/>Note: If the query is changed, you must edit this page and republish.";
                    ap.HIControlType = AtomHIControlType.DocumentLookup;
                    // Let's start the user out looking around the IXREMEXCustomizations directory structure for documents,
                    // since that's where any IXREMEX selector page would have its IQA query.
                    if (!DocumentSystem.DocumentKeyByPath("$/IXREMEXCustomizations/iParts/SelectorPage").Equals(Guid.Empty))
                    {
                        // A Guid.Empty result from DocumentKeyByPath is treated as a missing
                        // folder. The customizations folder is preferred, then $/Common/Queries,
                        // and the root "$" is assigned last without being checked.
                        ap.StartingPathDocumentVersionKey =
                            DocumentSystem.DocumentKeyByPath("$/IXREMEXCustomizations/iParts/SelectorPage");
                    }
                    else if (!DocumentSystem.DocumentKeyByPath("$/Common/Queries").Equals(Guid.Empty))
                    {
                        ap.StartingPathDocumentVersionKey = 
                            DocumentSystem.DocumentKeyByPath("$/Common/Queries");
                    }
                    else
                    {
                        ap.StartingPathDocumentVersionKey = DocumentSystem.DocumentKeyByPath("$");
                    }
					
                    break;
				// These settings, like any name not listed, fall through to default and keep only
				// what the base configuration set.
				case "IQASettings":
				case "FilterColumns":
				case "NavigationURLs":
                default:
                    break;
            }
		}
		#endregion
	}
}
