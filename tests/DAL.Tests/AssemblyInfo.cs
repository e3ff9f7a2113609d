using Xunit;

// SQLHelper.connStr and SQLiteHelper.connStr are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
