/*
 * Gives one static entry point to command stations, all kept in a single shared
 * CommandStationDictionary. The shorter overloads pass null for a missing name or options and 0
 * for the instance, so repeated calls with the same name and no instance number get the same
 * cached object.
 */
using VelteTix.Utils;

using VelteTix.YaMRC.CommandStation;

namespace VelteTix.YaMRC
{
    public class YaMRC
    {
        private static CommandStationDictionary _commandStations = new CommandStationDictionary();

        public static ICommandStation GetCommandStationInstance()
        {
            return GetCommandStationInstance(null);
        }

        public static ICommandStation GetCommandStationInstance(string name)
        {
            return GetCommandStationInstance(name, null);
        }

        public static ICommandStation GetCommandStationInstance(string name, string options)
        {
            return GetCommandStationInstance(name, options, 0);
        }

        public static ICommandStation GetCommandStationInstance(string name, string options, int instance)
        {
            return _commandStations.GetCommandStationInstance(name, options,instance);
        }

    }
}
