using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmMovtoBD.Tests
{
    /// <summary>
    /// Each test logs in as "ana" in a company of its own, so that the rows of one test are not
    /// seen by another.
    /// </summary>
    public class KNmMovtoTests : IClassFixture<StandIn>, IDisposable
    {
        readonly StandIn standIn;
        /// <summary>
        /// A fresh client per test instance; Dispose closes it after each test.
        /// </summary>
        readonly KNmMovto server = new KNmMovto();
        readonly string company = Guid.NewGuid().ToString();
        /// <summary>
        /// Starts as null and is passed by reference to the provider calls; no test checks what
        /// comes back in it.
        /// </summary>
        object owner;

        public KNmMovtoTests(StandIn standIn)
        {
            this.standIn = standIn;
            server.Set_Appserver("127.0.0.1", standIn.Port);
            object login;
            string error;
            server.ProgramLogin(new object[] { "ana", "secret" }, out login, out error);
            server.AsignaEmpresa(new object[] { company });
        }

        public void Dispose()
        {
            server.Dispose();
            // Mono's listener drops a connection that comes while it still closes a session, so the
            // next test connects only once that is done.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Static and internal so ReconnectTests can reuse it, and it returns the raw result so
        /// callers can assert DBNull.Value.
        /// </summary>
        internal static object Apply(KNmMovto server, string provider, string rows)
        {
            int errors;
            object owner = null;
            object result = server.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(rows), 0, out errors, ref owner);
            Assert.Equal(0, errors);
            return result;
        }

        string GetRecords(string provider, int count, ref object parameters, out int recsOut)
        {
            return Encoding.UTF8.GetString((byte[])server.AS_GetRecords(provider, count, out recsOut, 0, null, ref parameters, ref owner));
        }

        [Fact]
        public void ProgramLogin_HandsBackTheUserOrRefusesAnEmptyPassword()
        {
            // A separate client, so the refused login leaves the fixture's logged-in session
            // untouched.
            using (var client = new KNmMovto())
            {
                client.Set_Appserver("127.0.0.1", standIn.Port);
                object output;
                string error;

                Assert.Equal(2, client.ProgramLogin(new object[] { "luis", "" }, out output, out error));
                Assert.Contains("password is empty", error);

                // The same channel can log in after a refusal; the output array holds just the
                // user name.
                Assert.Equal(0, client.ProgramLogin(new object[] { "luis", "x" }, out output, out error));
                Assert.Equal(new object[] { "luis" }, (object[])output);
            }
        }

        [Fact]
        public void ApplyUpdates_AndGetRecords()
        {
            Assert.Equal(DBNull.Value, Apply(server, "EMP", "a1\nb2\na3"));

            int recsOut;
            object parameters = new object[] { "a" };
            // Rows a1, b2 and a3 contain "a" twice, but count 1 keeps only the first, a1.
            Assert.Equal("a1", GetRecords("EMP", 1, ref parameters, out recsOut));
            Assert.Equal(1, recsOut);
            // A plain string is accepted as well as an array; with count -1 both matches, a1 and
            // a3, come back.
            parameters = "a";
            Assert.Equal("a1\na3", GetRecords("EMP", -1, ref parameters, out recsOut));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void GetRecords_SendsParamsAsAnArrayAndHandsBackAnEmptyString()
        {
            Apply(server, "EMP", "a1\nb2\nab3");
            int recsOut;
            // Each pair is what is sent and the rows expected. DBNull becomes one empty string,
            // which every row contains, so all three rows come back. "b" matches b2 and ab3, and
            // the array {"1"} matches only a1.
            foreach (var sent in new[] { new object[] { DBNull.Value, "a1\nb2\nab3" }, new object[] { "b", "b2\nab3" }, new object[] { new object[] { "1" }, "a1" } })
            {
                object parameters = sent[0];
                Assert.Equal(sent[1], GetRecords("EMP", -1, ref parameters, out recsOut));
                // Whatever was sent, the by-reference parameters read as an empty string after the
                // call.
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ProviderCalls()
        {
            Apply(server, "EMP", "a1\nb2\na3");
            Apply(server, "CARGOS", "c1");
            // The expected order is the order in which the providers were first written.
            Assert.Equal("EMP\nCARGOS", server.AS_GetProviderNames());
            Assert.Equal(3, server.AS_GetParams("EMP", ref owner));
            Assert.Equal("a1\na3", Encoding.UTF8.GetString((byte[])server.AS_RowRequest("EMP", Encoding.UTF8.GetBytes("a"), 0, ref owner)));
            // Only a3 contains "3", so the count is 1.
            Assert.Equal(1, server.AS_DataRequest("EMP", new object[] { "3" }));

            object parameters = null;
            // Removes the rows containing "a" (a1 and a3) and returns the number removed, 2, in
            // parameters, which leaves only b2.
            server.AS_Execute("EMP", "a", ref parameters, ref owner);
            Assert.Equal(2, parameters);
            Assert.Equal(1, server.AS_GetParams("EMP", ref owner));
        }

        [Fact]
        public void DataRequestAndGeneric_SendDBNullAsOneEmptyString()
        {
            Apply(server, "EMP", "a1\nb2");
            // DBNull is sent as one empty string, which both a1 and b2 contain, so the count is 2.
            Assert.Equal(2, server.AS_DataRequest("EMP", DBNull.Value));

            object output;
            Assert.Equal(1, server.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, (object[])output);
        }

        [Fact]
        public void ServiceFault_ReachesTheCallerAsCOMException()
        {
            var e = Assert.Throws<COMException>(() => server.AS_GetParams("NOPE", ref owner));
            Assert.Contains("Unknown provider: NOPE", e.Message);
        }

        [Fact]
        public void Generic_HandsTheValuesBackAsText()
        {
            object output;
            // Each value is converted with Convert.ToString, so the integer 7 returns as "7", and
            // the return is the number of values.
            Assert.Equal(2, server.Generic(new object[] { 7, "x" }, out output));
            Assert.Equal(new object[] { "7", "x" }, (object[])output);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServiceClock()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramAndUser()
        {
            server.ActualizarSalidas("NM01");
            object parameters = DBNull.Value;
            int recsOut;
            Assert.Equal("NM01\tana", GetRecords("SALIDAS", -1, ref parameters, out recsOut));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
        {
            // Each PROGRAMAS row is a code, a tab and a path. A known code gives the path, a space
            // and the parameters; an unknown code gives "".
            Apply(server, "PROGRAMAS", "NM01\t/opt/nm01");
            object paths;
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-e 01", "A", "ana", out paths);
            Assert.Equal(new object[] { "/opt/nm01 -e 01", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_CountsTheRows()
        {
            // The answer is the RMT row count after the append; the test's company is new, so the
            // count starts at 1, then 2.
            Assert.Equal(1, server.GenerarRMT(new object[] { "RMT1", 10 }));
            Assert.Equal(2, server.GenerarRMT(new object[] { "RMT2", 20 }));
        }

        [Fact]
        public void AsignaEmpresa_OtherCompanySeesOtherProviders()
        {
            Apply(server, "EMP", "a1");
            // Providers are kept per company on the same session, so a new company has none and
            // the name list is an empty string.
            server.AsignaEmpresa(new object[] { company + "-2" });
            Assert.Equal("", server.AS_GetProviderNames());
            server.AsignaEmpresa(new object[] { company });
            Assert.Equal("EMP", server.AS_GetProviderNames());
        }

        [Fact]
        public void EjecutarSQL_AnswersItsOutputOrItsError()
        {
            object output;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "UPDATE T SET A = ?", 5 }, out output, out error));
            Assert.Equal(new object[] { 1 }, (object[])output);

            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out output, out error));
            Assert.Contains("Empty SQL statement", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // The fixture's Dispose calls Dispose again afterwards, so a second Dispose must not
            // throw.
            server.Dispose();
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }

    /// <summary>
    /// Has no class fixture, because each test must own the process it kills or pauses.
    /// </summary>
    public class ReconnectTests
    {
        [Fact]
        public void ApplyUpdates_LogsInAgainAndRetriesWhenTheServiceRestarts()
        {
            using (var standIn = new StandIn())
            using (var server = new KNmMovto())
            {
                server.Set_Appserver("127.0.0.1", standIn.Port);
                object login;
                string error;
                server.ProgramLogin(new object[] { "ana", "secret" }, out login, out error);
                KNmMovtoTests.Apply(server, "EMP", "a1");

                // The restarted process listens on the same port but has empty memory and no
                // logged-in session.
                standIn.Dispose();
                standIn.Start();

                // After the restart, EMP holds only b1 and b2. A count of 2 shows the earlier a1
                // is gone and the batch was applied exactly once, where a second send would give
                // 4.
                Assert.Equal(DBNull.Value, KNmMovtoTests.Apply(server, "EMP", "b1\nb2"));
                object owner = null;
                Assert.Equal(2, server.AS_GetParams("EMP", ref owner));
            }
        }

        [Fact]
        public async Task ApplyUpdatesAndEjecutarSQL_AreNotSentAgainAfterTheSendTimeout()
        {
            using (var standIn = new StandIn())
            using (var server = new KNmMovto())
            using (var sql = new KNmMovto())
            using (var check = new KNmMovto())
            {
                object login;
                string error;
                // All three clients share the default company, so check sees what the other two
                // wrote.
                foreach (var client in new[] { server, sql, check })
                {
                    client.Set_Appserver("127.0.0.1", standIn.Port);
                    client.ProgramLogin(new object[] { "ana", "secret" }, out login, out error);
                }
                // Paused past the send timeout (1 min), the stand-in gets both calls only once it
                // resumes, and takes a moment to read them.
                standIn.Signal("STOP", 0).WaitForExit();
                var resume = standIn.Signal("CONT", 80);
                var execute = Task.Factory.StartNew(() => Assert.Throws<COMException>(() =>
                {
                    object output;
                    sql.EjecutarSQL(new object[] { "INSERT INTO T VALUES (1)" }, out output, out error);
                }), TaskCreationOptions.LongRunning);
                Assert.Throws<COMException>(() => KNmMovtoTests.Apply(server, "EMP", "a1"));
                await execute;
                resume.WaitForExit();
                await Task.Delay(3000);

                object owner = null;
                // One EMP row and one SQL row show that each call was delivered once after the
                // resume and not sent again.
                Assert.Equal(1, check.AS_GetParams("EMP", ref owner));
                Assert.Equal(1, check.AS_GetParams("SQL", ref owner));
            }
        }
    }
}
