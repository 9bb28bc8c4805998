using System;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// Tells which step a database creation or update is at.
    /// </summary>
    public class DatabaseUpdateProgressEventArgs : EventArgs
    {
        public DatabaseUpdateProgressEventArgs(string currentAction)
        {
            CurrentAction = currentAction;
        }

        /// <summary>
        /// Gets a text for the user, for example "Creating database".
        /// </summary>
        public string CurrentAction { get; }
    }
}
