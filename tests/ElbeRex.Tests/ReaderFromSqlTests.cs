/*
 * Runs ReaderFromSql against a local database over ODBC and checks rows, column lookup, XML
 * output, NULL handling, state flags and restarting. The reader fills its rows in the background,
 * so each test polls Read until a row is ready instead of expecting one at once. Every test that
 * leaves a reader running calls Stop in a finally block, so a failed assertion does not leave the
 * worker going.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ElbeRex;
using Xunit;

namespace ElbeRex.Tests
{
    /// <summary>
    /// ReaderFromSql on the local PostgreSQL that 004_ElbeRex/setup-db.sh sets up
    /// (ODBC data source "ElbeRex", table elberex_rows: one/first, two/NULL, three/last).
    /// </summary>
    public class ReaderFromSqlTests
    {
        const string Dsn = "DSN=ElbeRex";

        /// <summary>
        /// Checks the condition first, so one that is already true returns without sleeping;
        /// otherwise it polls every 20 ms and fails the test once 10 seconds have passed.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Read returns false while no row is ready yet, so this waits for the next row rather than
        /// taking an empty moment for the end.
        /// </summary>
        static void NextRow(ReaderFromSql reader)
        {
            WaitFor(reader.Read);
        }

        [Fact]
        public void RowsComeBackInOrderByIndexNameAndXml()
        {
            ReaderFromSql reader = new ReaderFromSql(Dsn, "SELECT name, note FROM elberex_rows ORDER BY id", 3);
            reader.Start();
            try
            {
                NextRow(reader);
                Assert.Equal(2, reader.FieldCount);
                Assert.Equal("note", reader.GetFieldName(1));
                // Lookup by name ignores case: "NOTE" here and "Name" below find the columns note
                // and name.
                Assert.Equal("one", reader[0]);
                Assert.Equal("first", reader["NOTE"]);
                // The expected text is one Record element with a child named after each column,
                // CRLF line ends and a tab before each child.
                Assert.Equal("<Record>\r\n\t<name>one</name>\r\n\t<note>first</note>\r\n</Record>", reader.GetXML());
                NextRow(reader);
                Assert.Equal("two", reader["Name"]);
                NextRow(reader);
                Assert.Equal("three", reader.GetString("name"));
                Assert.Equal("last", reader.GetString(1));
            }
            finally { reader.Stop(); }
        }

        [Fact]
        public void NullColumnsReadAsEmpty()
        {
            ReaderFromSql reader = new ReaderFromSql(Dsn, "SELECT name, note FROM elberex_rows WHERE id = 2", 1);
            reader.Start();
            try
            {
                NextRow(reader);
                Assert.Equal("two", reader["name"]);
                // The NULL note comes back as an empty string and as an empty element in the XML.
                Assert.Equal("", reader["note"]);
                Assert.Equal("<Record>\r\n\t<name>two</name>\r\n\t<note></note>\r\n</Record>", reader.GetXML());
            }
            finally { reader.Stop(); }
        }

        [Fact]
        public void ManyRowsReadWhileTheQueueFillsComeBackOnceEachInOrder()
        {
            ReaderFromSql reader = new ReaderFromSql(Dsn, "SELECT generate_series(1, 100000)::text AS n", 1);
            reader.Start();
            try
            {
                // All 100000 numbers must arrive once each and in order, with no row lost or
                // repeated while reading and filling overlap.
                for (int i = 1; i <= 100000; i++)
                {
                    while (!reader.Read()) { }  // the caller empties the queue while the worker fills it
                    Assert.Equal(i.ToString(), reader["n"]);
                }
            }
            finally { reader.Stop(); }
        }

        [Fact]
        public void MarkupInAValueIsEscapedInTheXml()
        {
            ReaderFromSql reader = new ReaderFromSql(Dsn, "SELECT 'a<b & c' AS name", 1);
            reader.Start();
            try
            {
                NextRow(reader);
                // The < and & in the value appear as &lt; and &amp; in the XML.
                Assert.Equal("<Record>\r\n\t<name>a&lt;b &amp; c</name>\r\n</Record>", reader.GetXML());
            }
            finally { reader.Stop(); }
        }

        [Fact]
        public void AMalformedConnectionStringStopsWithAConnectError()
        {
            ReaderFromSql reader = new ReaderFromSql("DSN=ElbeRex;x", "SELECT name FROM elberex_rows", 1);
            reader.Start();
            // No Stop call is made: after a failed connect, the state becomes exactly Stoped
            // combined with DBConnectError.
            WaitFor(() => reader.State == (ReaderFromSqlState.Stoped | ReaderFromSqlState.DBConnectError));
        }

        [Theory]
        [InlineData("DSN=ElbeRexNoSuchSource", "SELECT name FROM elberex_rows", ReaderFromSqlState.DBConnectError)]
        [InlineData(Dsn, "SELECT nosuch FROM elberex_rows", ReaderFromSqlState.DBReadError)]
        [InlineData(Dsn, "SELECT name FROM elberex_rows WHERE id < 0", ReaderFromSqlState.DBReadEmpty)]
        public void StateTellsConnectErrorReadErrorAndEmpty(string connection, string select, ReaderFromSqlState expected)
        {
            ReaderFromSql reader = new ReaderFromSql(connection, select, 1);
            reader.Start();
            try
            {
                // Each failure is a flag set alongside Running, so the state is masked for it; the
                // reader is still running yet has no row to give.
                WaitFor(() => (reader.State & expected) == expected);
                Assert.True((reader.State & ReaderFromSqlState.Running) == ReaderFromSqlState.Running);
                Assert.False(reader.Read());
            }
            finally { reader.Stop(); }
        }

        [Fact]
        public void StopEndsReadingAndInitStartsOver()
        {
            ReaderFromSql reader = new ReaderFromSql(Dsn, "SELECT name FROM elberex_rows ORDER BY id", 1);
            reader.Start();
            // A Count of 3 means the reader holds all three rows of the table before it is
            // stopped.
            WaitFor(() => reader.Count == 3);
            reader.Stop();
            // After Stop the state is Stoped alone, with neither Running nor an error flag.
            Assert.Equal(ReaderFromSqlState.Stoped, reader.State);
            Thread.Sleep(1500);     // a running reader would query again after its one-second pause
            // Drains the rows already held, so a later successful Read could only come from a
            // query run after Stop.
            while (reader.Read()) { }
            Thread.Sleep(1200);
            Assert.False(reader.Read());
            Assert.Equal(ReaderFromSqlState.Stoped, reader.State);

            // Init reuses the same reader with a new connection, query and third argument; the
            // field count and names then follow the new query.
            reader.Init(Dsn, "SELECT note AS other FROM elberex_rows WHERE id = 3", 1);
            reader.Start();
            try
            {
                NextRow(reader);
                Assert.Equal(1, reader.FieldCount);
                Assert.Equal("last", reader["other"]);
            }
            finally { reader.Stop(); }
        }
    }
}
