using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Draroro.Sage200.Tests
{
    /// <summary>
    /// What the tests do with screens: reach their own fields and handlers (as the tests call them behind the licence
    /// check), and close the windows they bring up.
    /// </summary>
    internal static class Screens
    {
        /// <summary>The value of the named field, declared on the object's type or one of its base types.</summary>
        public static T Field<T>(object owner, string name)
        {
            // Walks up the type chain because DeclaredOnly finds a field only on the type that
            // declares it, so a field declared on a base form would otherwise be missed.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Reached only when no type in the chain declares the name, so a renamed field fails
            // the test here rather than as a null cast.
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls the form's named event handler with no sender and empty event arguments.</summary>
        public static void Handle(object form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });

        /// <summary>Shows the screens, closing each other window that opens meanwhile (a licence refusal); returns those windows' titles.</summary>
        public static List<string> Show(params Form[] forms)
        {
            var refusals = new List<string>();
            // A Windows Forms timer ticks on the UI thread and only while messages are pumped, for
            // example inside the modal loop of a window raised while a screen loads. It polls
            // every 100 ms.
            var dismiss = new Timer { Interval = 100 };
            dismiss.Tick += (o, e) =>
            {
                // Copied with ToList before anything is closed, since closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !forms.Contains(f)).ToList())
                {
                    refusals.Add(box.Text);
                    box.Close();
                }
            };
            dismiss.Start();
            foreach (Form form in forms)
                form.Show();
            dismiss.Stop();
            return refusals;
        }

        /// <summary>Runs <paramref name="open"/>, closing every window it brings up (message boxes included); their types and captions.</summary>
        public static List<string> Dismissing(Action open)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (o, e) =>
            {
                // Every open form is closed here, including any that was already open before open
                // ran.
                foreach (Form window in Application.OpenForms.Cast<Form>().ToList())
                {
                    seen.Add(window.GetType().Name + ": " + window.Text);
                    window.Close();
                }
            };
            timer.Start();
            // The finally stops the timer even when open throws, so it cannot keep closing windows
            // during later tests.
            try { open(); } finally { timer.Stop(); }
            return seen;
        }
    }
}
