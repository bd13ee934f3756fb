/*
 * Caches assemblies by name, loading each on first lookup from the file "YaMRC" + name + ".dll".
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using System.IO;

namespace VelteTix.Utils
{
    public class AssemblyDictionary : Dictionary<string, Assembly>
    {
        new public Assembly this[string name]
        {
            get
            {
                if (!ContainsKey(name))
                {
                    // A missing, unloadable or invalid file returns null and adds nothing, so the
                    // next lookup tries the load again.
                    try { Add(name, Assembly.LoadFrom("YaMRC" + name + ".dll")); }
                    catch (FileNotFoundException) { return null; }
                    catch (FileLoadException) { return null; }
                    catch (BadImageFormatException) { return null; }
                }
                return base[name];
            }
            set
            {
                base[name] = value;
            }
        }
    }
}
