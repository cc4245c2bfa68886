/*
 * Adds a right-hand side panel of extra controls to host forms. Process-wide lists hold the
 * control factories registered per form type and the behaviours that act on a finished panel. For
 * a form with registrations, Attach builds each control and widens the form by the panel width
 * without squeezing its existing layout. It then docks the panel beside the main panel,
 * initialises controls implementing ISidePanelControl, and applies the matching behaviours.
 * Finally, it stops the form from shrinking below its widened width while the panel is visible.
 * Registrations must be in place before Attach runs for a form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sage.Common.Amendability;
using Sage.Common.Collections;
using Sage.Common.Controls;
using Draroro.Sage200.Behaviours;
using Draroro.Sage200.Controls;
using Draroro.Sage200.Models;

namespace Draroro.Sage200
{
    public static class SidePanelController
    {
        /// <summary>
        /// Minimum panel width; wider controls widen the panel instead.
        /// </summary>
        private const int PanelWidth = 300;
        private const int PanelPadding = 5;

        private static readonly List<SidePanelRegistration> registrations = new List<SidePanelRegistration>();
        private static readonly List<ISidePanelFormBehaviour> behaviours = new List<ISidePanelFormBehaviour>();

        static SidePanelController()
        {
            // Runs once, when the class is first used, so this behaviour is always present.
            RegisterBehaviour(new SOPOrderLineBehaviour());
        }

        public static void Register(Type FormType, string Name, Func<Control> Factory)
        {
            // Duplicates are judged by the form type's simple name plus the panel name; a repeat
            // registration is ignored and the first factory is kept.
            if (!registrations.Exists(x => x.FormType.Name == FormType.Name && x.Name == Name))
                registrations.Add(new SidePanelRegistration(FormType, Name, Factory));
        }
        public static void RegisterBehaviour(ISidePanelFormBehaviour Behaviour)
        {
            if (Behaviour == null)
                return;

            // At most one behaviour per concrete behaviour class and form type.
            if (!behaviours.Exists(x => x.GetType() == Behaviour.GetType() && x.FormType == Behaviour.FormType))
                behaviours.Add(Behaviour);
        }
        public static void RegisterBehaviour(Type FormType, Action<SidePanelContext> Action)
            => RegisterBehaviour(new DelegateSidePanelFormBehaviour(FormType, Action));

        public static bool AnyRegistrations(Type FormType)
            => registrations.Exists(x => x.FormType == FormType);

        public static void Attach(AmendableForm Form)
        {
            // Requires an exact runtime type match, so forms derived from a registered type get no
            // panel; behaviours at the end instead match derived forms too.
            var available = registrations.Where(x => x.FormType == Form.UnderlyingControl.GetType()).ToList();
            if (available.Count == 0)
                return;

            System.Windows.Forms.Form underlyingForm = Form.UnderlyingControl as System.Windows.Forms.Form;
            if (underlyingForm == null)
                return;

            // Create a copy of the Bound Objects collection.
            new BoundObjectCollection().AddRange(Form.BoundObjects);

            var instances = new List<Control>();
            foreach (var entry in available)
            {
                // A factory that returns null is skipped, and the control is named after its
                // registration.
                var instance = entry.Factory();
                if (instance == null)
                    continue;

                instance.Name = entry.Name;
                instances.Add(instance);
            }

            if (instances.Count == 0)
                return;

            // Widest control plus padding on both sides, but never below PanelWidth: a 320-wide
            // control gives 330, a 200-wide one gives 300.
            int preferredPanelWidth = Math.Max(instances.Max(x => x.Width) + (PanelPadding * 2), PanelWidth);
            // A size limit of Empty means no limit; limits that are set are widened by the panel
            // width so the form can reach its new width.
            if (underlyingForm.MaximumSize != System.Drawing.Size.Empty) underlyingForm.MaximumSize = new System.Drawing.Size(underlyingForm.MaximumSize.Width + preferredPanelWidth, underlyingForm.MaximumSize.Height);
            if (underlyingForm.MinimumSize != System.Drawing.Size.Empty) underlyingForm.MinimumSize = new System.Drawing.Size(underlyingForm.MinimumSize.Width + preferredPanelWidth, underlyingForm.MinimumSize.Height);

            int preferredWidth = underlyingForm.Width + preferredPanelWidth;

            underlyingForm.SuspendLayout();
            Sage.Common.Controls.Panel sidePanel = null;
            try
            {
                // Lock existing anchoring in order to grow the form rather than compressing the main panel.
                int controlWidth = underlyingForm.ClientSize.Width;
                var anchorLock = new Dictionary<Control, AnchorStyles>();
                foreach (Control control in underlyingForm.Controls)
                {
                    // Right- or bottom-anchored controls would stretch as the form widens, so
                    // everything is pinned top-left for the resize and then restored.
                    anchorLock.Add(control, control.Anchor);
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }

                // Finally, alter the width of the form to accomodate in one shot (any finicky handlers will update it further as necessary).
                underlyingForm.Width = preferredWidth;

                // Restore locked anchors.
                foreach (var pair in anchorLock)
                    pair.Key.Anchor = pair.Value;

                // Form has grown, now add panel and controls - they should then layout nicely.

                // Update main panel (so we don't interfere with it when adding the side panel).
                var mainPanel = Form.FindControlByName("mainPanel");
                var navigatorPanel = Form.FindControlByName("navigatorPanel");
                // Docked left at its old client width so that adding the side panel does not
                // resize it.
                mainPanel.Dock = DockStyle.Left;
                mainPanel.Width = controlWidth; // Should already be there, but want to refer to it for below.

                // Add returns the index of the new control, which is used to fetch it and take its
                // underlying panel.
                sidePanel = navigatorPanel.Controls[navigatorPanel.Controls.Add("panelAMP", "AMP Side Panel")].UnderlyingControl as Sage.Common.Controls.Panel;
                sidePanel.Name = "draroroSidePanel";
                sidePanel.Location = new System.Drawing.Point(controlWidth, 0);
                sidePanel.Size = new System.Drawing.Size(preferredPanelWidth, underlyingForm.ClientSize.Height);
                sidePanel.Dock = DockStyle.Right;

                // Bring mainPanel to the front and let it fill the remaining space.
                mainPanel.BringToFront();
                mainPanel.Dock = DockStyle.Fill;

                // Top-docked controls added later are laid out first, so adding them in reverse
                // puts the first registration at the top.
                foreach (var instance in instances.Reverse<Control>())
                {
                    // For multiple Controls, wrap up in a panel with padding.
                    var container = new System.Windows.Forms.Panel();
                    container.Name = instance.Name + "_padder";
                    // Container height is the control's height plus 5 pixels above and below.
                    container.Height = instance.Height + (PanelPadding * 2);
                    container.Dock = DockStyle.Top;

                    instance.Location = new System.Drawing.Point(PanelPadding, PanelPadding);
                    instance.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    container.Controls.Add(instance);
                    sidePanel.Controls.Add(container);
                }
            }
            finally
            {
                // Layout resumes even if a lookup or cast above throws.
                underlyingForm.ResumeLayout();
            }

            var context = new SidePanelContext(Form, sidePanel, preferredPanelWidth, preferredWidth, instances);
            foreach (var instance in instances)
            {
                var controlPanel = instance as ISidePanelControl;
                if (controlPanel != null)
                {
                    // A failing control is reported and the remaining controls are still
                    // initialised.
                    try
                    {
                        controlPanel.Initialise(context);
                    }
                    catch (Exception ex)
                    {
                        Utils.Alert(ex);
                    }
                }
            }

            // IsInstanceOfType also matches forms derived from the behaviour's form type.
            var filtered = behaviours.Where(x => x.FormType.IsInstanceOfType(underlyingForm)).ToList();
            foreach (var behaviour in filtered)
            {
                try
                {
                    behaviour.Apply(context);
                }
                catch (Exception ex)
                {
                    Utils.Alert(ex);
                }
            }

            // If the form is narrowed below the widened width while the panel is visible, it is
            // forced back; the break means the loop body runs at most once, so it acts as a single
            // check, and a hidden panel lets the form shrink.
            Form.Resize += (s, e) =>
            {
                int width = Form.Width;
                while (width < preferredWidth)
                {
                    if (sidePanel.Visible)
                        Form.Width = preferredWidth;
                    break;
                }
            };
        }
    }
}
