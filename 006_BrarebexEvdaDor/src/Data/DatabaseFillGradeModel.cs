using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The content of a notification about the fill grade of a database.
    /// </summary>
    [Serializable]
    public class DatabaseFillGradeModel
    {
        public DatabaseFillGradeModel()
        {
        }

        /// <param name="role">The role that measured the fill grade.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="fillGrade">The used part of the maximum size of the database, between 0 and 1.</param>
        /// <param name="usedSpace">The used space, in bytes.</param>
        /// <param name="infoThreshold">The fill grade from which an information is sent.</param>
        /// <param name="warningThreshold">The fill grade from which a warning is sent.</param>
        public DatabaseFillGradeModel(Enum role, string databaseName, double fillGrade, long usedSpace, double infoThreshold, double warningThreshold)
        {
            Role = role?.ToString();
            DatabaseName = databaseName;
            FillGrade = fillGrade;
            UsedSpace = usedSpace;
            InfoThreshold = infoThreshold;
            WarningThreshold = warningThreshold;
        }

        public string Role { get; set; }

        public string DatabaseName { get; set; }

        public double FillGrade { get; set; }

        public long UsedSpace { get; set; }

        public double InfoThreshold { get; set; }

        public double WarningThreshold { get; set; }
    }
}
