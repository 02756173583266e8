// Stand-in for SQL Server running on PostgreSQL: a data adapter over the stand-in's commands.
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// Fills and updates DataSets through SqlServerStandInCommand. Column names come back
    /// upper-case. Any UpdateBatchSize is accepted; rows are still sent one at a time.
    /// </summary>
    public class SqlServerStandInDataAdapter : DbDataAdapter
    {
        public SqlServerStandInDataAdapter()
        {
        }

        public SqlServerStandInDataAdapter(SqlServerStandInCommand oSelectCommand)
        {
            SelectCommand = oSelectCommand;
        }

        public override int UpdateBatchSize
        {
            // The base class batches only when this is not 1, and it cannot batch.
            get { return 1; }
            set { }
        }
    }
}
