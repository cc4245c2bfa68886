// Stands in for what the Sage 200 desktop program exposes to add-ons (StandardDesktop.Program): its main window, the
// desktop (StandardDesktop.MainDesktopForm) when it is open.
using System.Linq;
using System.Windows.Forms;

namespace StandardDesktop
{
    public static class Program
    {
        public static Form MainDesktopWindow => Application.OpenForms.OfType<MainDesktopForm>().FirstOrDefault();
    }
}
