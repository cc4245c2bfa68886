using System;
using System.Reflection;

namespace Draroro.Sage200.Tests
{
    /// <summary>Reaches a screen's own fields and handlers, as the tests call them behind the licence check.</summary>
    internal static class FormReflection
    {
        /// <summary>The value of the named field, declared on the object's type or one of its base types.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls the form's named event handler with no sender and empty event arguments.</summary>
        public static void Handle(object form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
    }
}
