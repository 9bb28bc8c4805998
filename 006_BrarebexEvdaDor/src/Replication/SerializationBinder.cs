/*
 * Resolves type names while JSON is deserialized, redirecting three old replication artefact type
 * names to their new HashTrust namespace. Everything else goes to Newtonsoft's
 * DefaultSerializationBinder. Writing always uses the default names, so new data carries only the
 * current type names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json.Serialization;

namespace Brarebex.EvdaDor.Replication
{
    // This class maps deserialized types to their new equivalents (used on old resynchronization artifacts)
    internal class SerializationBinder : ISerializationBinder
    {
        private static readonly DefaultSerializationBinder Default = new DefaultSerializationBinder();

        /// <summary>
        /// Maps an old pair of assembly and type name to its new pair. The assembly name is the
        /// same on both sides, and only the namespace changes.
        /// </summary>
        private static Dictionary<(string assemblyName, string typeName), (string assemblyName, string typeName)> TypeMapping =
            new Dictionary<(string assemblyName, string typeName), (string assemblyName, string typeName)>
            {
                {("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.BatchHashTrustEntryReplicationArtifact"), ("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.HashTrust.BatchHashTrustEntryReplicationArtifact")},
                {("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.BatchHashTrustEntryReplicationArtifactEntry"), ("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.HashTrust.BatchHashTrustEntryReplicationArtifactEntry")},
                {("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.HashTrustEntryReplicationArtifact"), ("Brarebex.EvdaDor.DataStoreSystem", "Brarebex.EvdaDor.DataStoreSystem.HashTrust.HashTrustEntryReplicationArtifact")}
            };

        public Type BindToType(string assemblyName, string typeName)
        {
            // An exact match on both the assembly and the type name binds the new type directly.
            if (TypeMapping.TryGetValue((assemblyName, typeName), out (string assemblyName, string typeName) result))
            {
                return Default.BindToType(result.assemblyName, result.typeName);
            }

            // Otherwise the old names may sit inside a longer type name, such as a generic
            // argument. Each "type, assembly" substring is replaced, so
            // "...DataStoreSystem.HashTrustEntryReplicationArtifact,
            // Brarebex.EvdaDor.DataStoreSystem" becomes
            // "...DataStoreSystem.HashTrust.HashTrustEntryReplicationArtifact, ...". The ",
            // assembly" suffix keeps one key from matching inside another's longer name. New names
            // never contain an old key, so the order of iteration does not matter.
            foreach (var variable in TypeMapping)
            {
                var assemblyTypeNameToReplaceWith = variable.Key.typeName + ", " +  variable.Key.assemblyName;
                var assemblyTypeNameToReplaceAgainst = variable.Value.typeName + ", " + variable.Value.assemblyName;

                if (typeName.Contains(assemblyTypeNameToReplaceWith))
                {
                    typeName = typeName.Replace(assemblyTypeNameToReplaceWith, assemblyTypeNameToReplaceAgainst);
                }
            }

            return Default.BindToType(assemblyName, typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            Default.BindToName(serializedType, out assemblyName, out typeName);
        }
    }
}
