/*
 * Persists an installer assembly's state between installer runs, using a binary-serialized
 * Hashtable in a file next to that assembly. InstallerStateBag calls Get before the installers
 * run. It then calls Save after a non-uninstall phase, and Delete after an uninstall.
 * InstallerIsEnabled decides which Installer types take part.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Reflection;

namespace SolbeNex.Configuration.Install {
    /// <summary>
    /// Static helper class for providing state saving to persist state between installer runs.
    /// </summary>
    internal static class StateSaver {
        /// <summary>
        /// Deletes the temporary file used to save the installation state.
        /// </summary>
        /// <param name="assemblyFilename">The assembly name by which the state file is identified.
        /// Must not be null or empty.</param>
        internal static void Delete(String assemblyFilename) {
            if(String.IsNullOrEmpty(assemblyFilename)) throw new ArgumentNullException("assemblyFilename");
            String stateSaverFile = GetStateSaverFilename(assemblyFilename);
            // A missing state file is not an error; Delete then does nothing.
            if(File.Exists(stateSaverFile)) File.Delete(stateSaverFile);
        }

        /// <summary>
        /// Gets the saved state for the provided install phase.
        /// </summary>
        /// <param name="assemblyFile">The assembly file by which the state file is identified.</param>
        /// <param name="phase">The installation phase.</param>
        /// <returns>The saved state for the specified installation phase.</returns>
        internal static IDictionary Get(String assemblyFile, InstallPhase phase) {
            if(String.IsNullOrEmpty(assemblyFile)) throw new ArgumentNullException("assemblyFile");
            // Install always starts from an empty table, ignoring any state file left from an
            // earlier run.
            if(phase == InstallPhase.Install) return new Hashtable();

            String stateSaverFile = GetStateSaverFilename(assemblyFile);

            BinaryFormatter formatter = new BinaryFormatter();

            // With no file, for example when an earlier Save skipped an empty table, later phases
            // get an empty table.
            if(!File.Exists(stateSaverFile)) return new Hashtable();
            using(Stream stream = File.OpenRead(stateSaverFile)) {
                // The cast matches what Save writes when it is handed the table from Get.
                return (Hashtable)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Saves the specified state collection.
        /// </summary>
        /// <param name="savedState">The state to save.</param>
        /// <param name="assemblyFilename">The assembly file by which the state file is identified.</param>
        internal static void Save(ICollection savedState, String assemblyFilename) {
            if(savedState == null) throw new ArgumentNullException("savedState");
            if(String.IsNullOrEmpty(assemblyFilename)) throw new ArgumentNullException("assemblyFilename");

            Trace.WriteLine(String.Format("Saved state contains {0} elements.", savedState.Count));
            // An empty table is not written, and any state file already on disk stays as it is.
            if(savedState.Count == 0) {
                Trace.WriteLine(String.Format("Saved is empty. Nothing will be saved"));
                return;
            }

            String stateSaverFile = GetStateSaverFilename(assemblyFilename);

            BinaryFormatter formatter = new BinaryFormatter();

            Trace.WriteLine(String.Format("Saving state to {0}", stateSaverFile));
            using(Stream stream = File.Create(stateSaverFile)) {
                formatter.Serialize(stream, savedState);
                stream.Flush();
            }
        }

        /// <summary>
        /// The state file has the assembly's full name plus ".installstate" and sits in the same
        /// folder, so "dir\Setup.dll" maps to "dir\Setup.dll.installstate".
        /// </summary>
        private static String GetStateSaverFilename(String assemblyFile) { return Path.Combine(Path.GetDirectoryName(assemblyFile), Path.GetFileName(assemblyFile) + ".installstate"); }

        /// <summary>
        /// Gets the wheter the installer is enabled to be run.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>True if the RunInstallerAttribute specifies that the installer should be executed. False otherwise.</returns>
        internal static Boolean InstallerIsEnabled(MemberInfo type) {
            // Without the attribute the lookup yields null, and the comparison gives false, so
            // only an explicit RunInstaller(true) enables a type.
            return (Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute)) as RunInstallerAttribute)?.RunInstaller == true;
        }
    }
}
