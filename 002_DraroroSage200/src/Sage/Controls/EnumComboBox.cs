/*
 * Extends the ObjectStore enum combo box so each instance shows enum descriptions in a
 * non-editable drop-down list. The second constructor sets Source only after those defaults are
 * applied. Dispose releases the component container and then runs the base cleanup.
 */
namespace Draroro.Sage200.Controls
{
    using Sage.Common.Controls;
    using System.ComponentModel;
    using System.Windows.Forms;
    public class EnumComboBox : Sage.ObjectStore.Controls.EnumComboBox
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public EnumComboBox()
            : base()
        {
            this.InitializeComponent();
            this.DisplayMember = "Description";
            this.DisplayMemberType = DisplayMemberType.EnumDescription;
            // DropDownList blocks free text, so the user can only choose one of the listed values.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public EnumComboBox(string Source)
            : this()
        {
            // This runs after the parameterless constructor through this(), so the display
            // settings are already in place.
            this.Source = Source;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
