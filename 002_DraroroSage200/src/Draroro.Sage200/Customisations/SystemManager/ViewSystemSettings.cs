/*
 * Passes its form straight to SystemSettings and adds no behaviour of its own.
 */
using Sage.Common.Amendability;

namespace Draroro.Sage200.Customisations.SystemManager
{
    public class ViewSystemSettings : SystemSettings
    {
        public ViewSystemSettings(AmendableForm Form) : base (Form)
        {
        }
    }
}
