using System;
using System.Threading;
using ElbeRex;

namespace ElbeRexExample
{
    /// <summary>
    /// The caller's part of ReaderFromSql: start it on a connection string and a SELECT,
    /// print each row as XML until the rows stop coming, and stop it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ElbeRexExample.exe \"<ODBC connection string>\" \"<SELECT ...>\" [MinRecord]");
                return 2;
            }
            ReaderFromSql reader = new ReaderFromSql(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 1);
            reader.Start();
            // The reader pauses a second between its passes over the SELECT: half a second without a row
            // once rows came (or the reader told an error or an empty result) means the rows stopped coming.
            DateTime last = DateTime.Now;
            bool came = false;
            while (DateTime.Now - last < TimeSpan.FromMilliseconds(came ? 500 : 10000))
            {
                if (reader.Read())
                {
                    Console.WriteLine(reader.GetXML());
                    came = true;
                    last = DateTime.Now;
                }
                else
                {
                    if (!came && (reader.State & (ReaderFromSqlState.DBConnectError | ReaderFromSqlState.DBReadError | ReaderFromSqlState.DBReadEmpty)) != 0)
                        break;
                    Thread.Sleep(50);
                }
            }
            ReaderFromSqlState state = reader.State;
            reader.Stop();
            Console.WriteLine("State: " + state);
            return (state & (ReaderFromSqlState.DBConnectError | ReaderFromSqlState.DBReadError)) != 0 ? 1 : 0;
        }
    }
}
