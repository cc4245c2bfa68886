/*
 * Lists every LicenseTypeEnum member with a display name and a flag showing whether the current
 * licence enables it, sorted by display name. Fetch reads the licensed bit mask once, then for
 * each member tests that member's bits and chooses a name for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sage.ObjectStore;

namespace Draroro.Sage200.Models
{
    public class AvailableModules : MetaDataObjectCollection
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AvailableModule this[int index]
        {
            get { return (AvailableModule)base[index]; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AvailableModule First
        {
            get { return (AvailableModule)base.First; }
        }

        public static AvailableModules Fetch()
        {
            // A LicenseException leaves licensed null, which marks every module as disabled
            // instead of failing.
            ulong? licensed = null;
            try
            {
                licensed = QUAVONEXLicense.GetLicensedModules();
            }
            catch (Draroro.Sage200.Licensing.LicenseException)
            {
            }

            AvailableModules modules = new AvailableModules();
            List<AvailableModule> found = new List<AvailableModule>();

            foreach (string name in Enum.GetNames(typeof(LicenseTypeEnum)))
            {
                ulong value = (ulong)Enum.Parse(typeof(LicenseTypeEnum), name);
                // A module is enabled only if every bit of its value is in the mask. For example,
                // with mask 4 a member valued 6 is off, because 4 & 6 is 4; a member valued 0 is
                // on whenever a mask was read.
                bool enabled = licensed.HasValue && (licensed.Value & value) == value;
                string display = name;

                // One name takes the member's description. Names outside the listed set pass
                // through CamelSplit. Each listed name either gets a fixed text from the branches
                // below or keeps the raw enum name.
                if (name == ma.egt(23529))
                    display = Utils.GetDescription((LicenseTypeEnum)value);
                else if (name != ma.egt(23541) && name != ma.egt(23436) && name != ma.egt(23440) && name != ma.egt(8471)
                    && name != ma.egt(8478) && name != ma.egt(8391) && name != ma.egt(8446) && name != ma.egt(8321) && name != ma.egt(8268))
                    display = Draroro.Extensions.CamelSplit(name);
                else if (name == ma.egt(8391))
                    display = ma.egt(8214);
                else if (name == ma.egt(8446))
                    display = ma.egt(8446);
                else if (name == ma.egt(8321))
                    display = ma.egt(8238);
                else if (name == ma.egt(8268))
                    display = ma.egt(9187);

                found.Add(new AvailableModule { Name = display, Value = value, Enabled = enabled });
            }

            // OrderBy sorts with the default string comparer and keeps enum order for names that
            // compare equal.
            foreach (AvailableModule module in found.OrderBy(m => m.Name))
                modules.Add(module);

            return modules;
        }

        public AvailableModules()
        {
        }
    }

    public class AvailableModule : MetaDataObject
    {
        public string Name { get; set; }
        public ulong Value { get; set; }
        public bool Enabled { get; set; }

        public string OnOrOff
        {
            // Returns one of two fixed texts, depending on Enabled.
            get { return Enabled ? ma.egt(23524) : ma.egt(23520); }
        }
    }
}
