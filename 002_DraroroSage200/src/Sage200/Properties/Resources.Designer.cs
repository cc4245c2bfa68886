using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Draroro.Sage200.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager(global::ma.egt(12027), typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static Icon Draroro_32x32
        {
            get { return (Icon)ResourceManager.GetObject(global::ma.egt(11954), resourceCulture); }
        }

        public static Icon Draroro_DARK
        {
            get { return (Icon)ResourceManager.GetObject(global::ma.egt(11965), resourceCulture); }
        }

        public static Icon Draroro_LIGHT
        {
            get { return (Icon)ResourceManager.GetObject(global::ma.egt(11849), resourceCulture); }
        }
    }
}
