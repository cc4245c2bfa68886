using System;
using System.Collections.Generic;
using Sage.Common.Amendability;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Joins the add-on to Sage's screens: the handlers registered for a Sage form type are called with the form (as an
    /// AmendableForm) each time the desktop opens one; a module's setup handler is what SettingsForm's Setup button opens.
    /// </summary>
    public static class FormController
    {
        private static readonly Dictionary<Type, List<EventHandler>> formHandlers = new Dictionary<Type, List<EventHandler>>();
        private static readonly Dictionary<LicenseTypeEnum, EventHandler> setupHandlers = new Dictionary<LicenseTypeEnum, EventHandler>();

        static FormController()
        {
            AmendableForm.Opened += new EventHandler(Form_Opened);
        }

        /// <summary>
        /// Call Handler with the form whenever a form of FormType opens
        /// </summary>
        public static void Register(Type FormType, EventHandler Handler)
        {
            if (!formHandlers.TryGetValue(FormType, out List<EventHandler> handlers))
                formHandlers.Add(FormType, handlers = new List<EventHandler>());
            handlers.Add(Handler);
        }

        /// <summary>
        /// The setup screen of a licensed module
        /// </summary>
        public static void SetupSubscribe(LicenseTypeEnum LicenseType, EventHandler Handler)
        {
            setupHandlers[LicenseType] = Handler;
        }

        public static bool SetupExists(LicenseTypeEnum LicenseType)
        {
            return setupHandlers.ContainsKey(LicenseType);
        }

        /// <summary>
        /// Opens the module's setup; false when it has none
        /// </summary>
        public static bool InvokeSetup(LicenseTypeEnum LicenseType)
        {
            if (!setupHandlers.TryGetValue(LicenseType, out EventHandler handler))
                return false;
            handler(null, EventArgs.Empty);
            return true;
        }

        private static void Form_Opened(object sender, EventArgs e)
        {
            AmendableForm form = (AmendableForm)sender;
            if (!formHandlers.TryGetValue(form.UnderlyingControl.GetType(), out List<EventHandler> handlers))
                return;
            foreach (EventHandler handler in handlers)
            {
                try
                {
                    handler(form, e);
                }
                catch (Exception ex)
                {
                    Log.Error("FormController: " + form.UnderlyingControl.GetType().FullName + " - " + ex.Message);
                }
            }
        }
    }
}
