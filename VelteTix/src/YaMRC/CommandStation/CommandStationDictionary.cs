/*
 * Creates command stations by reflection on first request and caches them under a key made of
 * instance number and name.
 */
#region Using Statements

using System.Collections.Generic;

using System.Reflection;
using VelteTix.Utils;
#endregion

namespace VelteTix.YaMRC.CommandStation
{
    public class CommandStationDictionary :Dictionary<string, ICommandStation>
    {
        private AssemblyDictionary assemblies = new AssemblyDictionary();

        public ICommandStation GetCommandStationInstance(string name, string options, int instance)
        {
            // Instance 2 and name X give the key "2+X", so one name can have several separate
            // instances.
            string instanceName = instance.ToString() + "+" + name;
            if (!ContainsKey(instanceName))
            {
                Assembly assembly = assemblies[name];
                // An assembly that failed to load makes this return null without caching anything,
                // so a later call tries again.
                if (assembly == null)
                    return null;
                // The type name is matched ignoring case, and the options string goes to its
                // constructor.
                this[instanceName] = assembly.CreateInstance("VelteTix.YaMRC." + name + ".CommandStation", true, 0, null, new object[] { options }, null, null) as ICommandStation;
            }
            return this[instanceName];
        }
   }
}
