/*
 * Lists an assembly's embedded resources, wrapping each one as an AssemblyManifestResource. The
 * one named after the assembly with a ".g.resources" suffix is also read as a resources pack. Each
 * entry in that pack whose type is "ResourceTypeCode.Stream" is added as an AssemblyPackResource
 * tied to its manifest wrapper. Pack entries come right after their container in the returned
 * list.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Melravik.PeInspector.Reflection {
    public static class ResourceExtractor {

        #region Static Methods

        public static IEnumerable<AssemblyResource> ExtractResources(Assembly assembly, ResourceExtractionOptions options = ResourceExtractionOptions.None) {

            var assemblyName = assembly.GetName().Name;
            // For an assembly named "App" this gives "App.g.resources".
            var packName = assemblyName + ".g.resources";

            #region Retrieve manifest resources and wrap them as AssemblyManifestResource models

            var list = new List<AssemblyResource>();

            foreach (var resName in assembly.GetManifestResourceNames()) {

                byte[] resBytes = null;

                using (var stm = assembly.GetManifestResourceStream(resName)) {
                    if (stm != null) {
                        // The resource is read into memory because the pack branch below parses
                        // these bytes.
                        var length = (int)stm.Length;
                        resBytes = new byte[length];
                        stm.Read(resBytes, 0, length);
                    }
                }
               
                AssemblyResource manifest =
                    new AssemblyManifestResource(assembly, resName);
                
                list.Add(manifest);

                // Ordinal, case-sensitive match, so at most one resource name per assembly is
                // treated as a pack.
                if (resName == packName) {

                    var mstm = new MemoryStream(resBytes);
                    var reader = new ResourceReader(mstm);
                    
                    var entries = reader.GetEnumerator();

                    while (entries.MoveNext()) {
                        
                        var packResKey = (string)entries.Key;
                        string packResType;
                        byte[] packResData;
                        // Only the returned type name is used, to pick which entries to keep.
                        reader.GetResourceData(packResKey, out packResType, out packResData);
                        
                        if (packResType == "ResourceTypeCode.Stream") {                            
                            AssemblyResource packResource = 
                                new AssemblyPackResource(manifest, packResKey);
                            list.Add(packResource);
                        }
                    }
                }
            }

            #endregion

            return list;
        }

        #endregion

    }

}
