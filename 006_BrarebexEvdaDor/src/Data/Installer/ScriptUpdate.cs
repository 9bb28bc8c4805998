/*
 * Splits a SQL script into batches at lines that hold only GO, because GO is a client-side
 * separator the server does not accept. It then runs the batches in order on the given connection
 * and transaction. The first batch that fails stops the rest and is reported with its text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Brarebex.EvdaDor.Data.Installer
{
    internal class ScriptUpdate
    {
        private readonly string[] _Commands;

        public ScriptUpdate(string script)
        {
            // An empty script is rejected. A script made only of GO lines passes but yields no
            // commands, so InstallUpdate then does nothing.
            if (string.IsNullOrEmpty(script))
            {
                throw new ArgumentNullException(nameof(script));
            }

            List<string> commandBlocks = new List<string>();
            // For example, "create table t(a int)\ngo\nselect 1" gives two batches, and go in any
            // letter case matches.
            commandBlocks.AddRange(Regex.Split(script, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline));
            // Walks backwards so that RemoveAt does not shift entries not yet checked. Blank
            // blocks come from GO lines at the start or end of the script or from consecutive GO
            // lines.
            for (int i = commandBlocks.Count - 1; i >= 0; i--)
            {
                if (commandBlocks[i].IsNullOrWhiteSpace())
                {
                    commandBlocks.RemoveAt(i);
                }
            }

            Trace.WriteLine($"Found {commandBlocks.Count} commands...");

            _Commands = commandBlocks.ToArray();
        }

        public void InstallUpdate(SqlConnection connection, SqlTransaction transaction)
        {
            foreach (string commandString in _Commands)
            {
                try
                {
                    Trace.WriteLine("Executing command: " + commandString);
                    using (SqlCommand command = new SqlCommand(commandString, connection, transaction))
                    {
                        // Zero means no time limit, so long migration batches are not cut off.
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is wrapped, with the failing batch text added. Other
                    // exceptions propagate unchanged.
                    throw new InvalidOperationException(string.Format("Failed to execute an SQL command. Error: {0}.\n\nThe following command failed to execute:\n{1}", ex.Message, commandString), ex);
                }
            }
        }
    }
}
