/*
 * Rebinds type names during binary deserialization so that data written by three older assemblies
 * loads into types of the currently executing assembly. Assembly-level rules are checked first.
 * Two generic-argument rules handle types whose own assembly differs but whose argument is
 * Config_Point or Config_Tolerance from the old key-generator assembly.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;


namespace Jalsavo.Sdk.Devices.Id.Business.Converters
{
    public class TypeConverter : SerializationBinder
    {
        // Converts type names for binary deserialization
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type mTypeObjType = null;
            // Each assembly rule needs the neutral-culture, unsigned assembly marker too, so a
            // signed or culture-specific assembly of the same name is not redirected.
            if (assemblyName.Contains("IDTX KeyGenerator") && assemblyName.Contains("Culture=neutral, PublicKeyToken=null"))
            {
                assemblyName = Assembly.GetExecutingAssembly().FullName;
                mTypeObjType = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                return mTypeObjType;
            }

            if (assemblyName.Contains("IDTX_Instrument") && assemblyName.Contains("Culture=neutral, PublicKeyToken=null"))
            {
                assemblyName = Assembly.GetExecutingAssembly().FullName;
                mTypeObjType = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                return mTypeObjType;
            }

            // Reached when the outer generic type lives elsewhere, such as a framework assembly,
            // but its type argument came from the old assembly.
            if (typeName.Contains("[[Shared_Classes.Config_Point, IDTX KeyGenerator") && typeName.Contains("Culture=neutral, PublicKeyToken=null]]"))
            {
                // Everything before the first '[' is kept, so
                // "System.Collections.Generic.List`1[[Shared_Classes.Config_Point, old…]]" becomes
                // "System.Collections.Generic.List`1[[Shared_Classes.Config_Point, <executing
                // assembly>]]", while assemblyName stays unchanged.
                typeName = typeName.Split('[')[0] + "[[Shared_Classes.Config_Point, " + Assembly.GetExecutingAssembly().FullName + "]]";
                mTypeObjType = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                return mTypeObjType;
            }

            if (typeName.Contains("[[Shared_Classes.Config_Tolerance, IDTX KeyGenerator") && typeName.Contains("Culture=neutral, PublicKeyToken=null]]"))
            {
                typeName = typeName.Split('[')[0] + "[[Shared_Classes.Config_Tolerance, " + Assembly.GetExecutingAssembly().FullName + "]]";
                mTypeObjType = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                return mTypeObjType;
            }

            if (assemblyName.Contains("IDTX Production") && assemblyName.Contains("Culture=neutral, PublicKeyToken=null"))
            {
                assemblyName = Assembly.GetExecutingAssembly().FullName;
                mTypeObjType = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                return mTypeObjType;
            }

            // No rule matched, so null is returned; a BinaryFormatter then resolves the type with
            // its own default binding.
            return mTypeObjType;
        }
    }
}
