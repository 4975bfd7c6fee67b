using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field base object
    /// </summary>
    public abstract class FormField
    {
        /// <summary>
        /// Gets or sets the empty message used in the read-only form.
        /// </summary>
        /// <value>The empty message.</value>
        public string EmptyMessage { get; set; }

        /// <summary>
        /// Gets or sets the field configuration.
        /// </summary>
        /// <value>The field configuration.</value>
        public FieldConfig FieldConfiguration { get; set; }

        /// <summary>
        /// Return the control asscoiated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed.</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public abstract IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly);

        /// <summary>
        /// Display the value as read-only by itself.
        /// </summary>
        /// <param name="fieldValueObject">Object</param>
        /// <returns>Read Only Display</returns>
        public abstract string ReadOnlyFormat(object fieldValueObject);

        /// <summary>
        /// Gets a value indicating whether to provide a unique ID to the field enabling the label to focus the control.
        /// </summary>
        public virtual bool FixLabelAssociation => false;
    }
}
