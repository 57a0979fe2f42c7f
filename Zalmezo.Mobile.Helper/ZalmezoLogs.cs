/*
 * One row of the SQLite log table: ZalmezoLog fills it and ZalmezoLogsService stores it.
 */
using System;
using SQLite;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoLogs
    {
        #region Properties

        /// <summary>
        /// ZalmezoLog leaves this null, so SQLite assigns the next id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? IdEventLog { get; set; }

        public Guid? CorrelationGuid { get; set; }

        public string LogDescription { get; set; }

        public int LogLevel { get; set; }

        public DateTime LogDate { get; set; }

        public string SerializedJson { get; set; }

        #endregion Properties
    }
}
