/*
 * Keeps the amendable form it is given and adds nothing else to it.
 */
using Sage.Common.Amendability;

namespace Draroro.Sage200.Customisations.SystemManager
{
    public class SystemSettings
    {
        AmendableForm form;
        public SystemSettings(AmendableForm Form)
        {
            form = Form;
        }
    }
}
