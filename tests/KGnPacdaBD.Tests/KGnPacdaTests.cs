namespace KGnPacdaBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using Xunit;

    /// <summary>
    /// Drives the real KGnPacda as a COM caller would, against the stand-in application server
    /// opened in-process on a free loopback port.
    /// </summary>
    public class KGnPacdaTests : IDisposable
    {
        /// <summary>
        /// Kept so a test can reopen the server on the same port after aborting it.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Not readonly because the reconnect test replaces the host.
        /// </summary>
        private ServiceHost host;
        private readonly KGnPacda com = new KGnPacda();

        public KGnPacdaTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppServer.Program.Open(this.port);
            this.com.Set_Appserver("127.0.0.1", this.port.ToString());
        }

        public void Dispose()
        {
            this.com.Dispose();
            // Abort tears the host down at once instead of waiting for open sessions as Close
            // would.
            this.host.Abort();
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, this.com.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        private static object Packet(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndGuardsOtherCalls()
        {
            object dataOut;
            string error;
            // No login yet, so the server's fault must reach the caller as a COMException carrying
            // its text.
            COMException refused = Assert.Throws<COMException>(() => this.com.GenerarRMT(new object[] { 1 }));
            Assert.Contains("Sesión no iniciada", refused.Message);
            // An empty password is refused with return code 1 and the server's error text, not an
            // exception.
            Assert.Equal(1, this.com.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, this.com.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        }

        [Fact]
        public void Generic_SendsDbNullAsEmptyStringAfterAsignaEmpresa()
        {
            this.Login();
            this.com.AsignaEmpresa(new object[] { "E01" });
            object dataOut;
            // The server echoes user, company, then the input items and returns their count, so 1
            // and a trailing "" require DBNull.Value to arrive as one empty string.
            Assert.Equal(1, this.com.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "E01", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerTime()
        {
            // No login is needed here; one minute each way covers the call's delay on the shared
            // clock.
            Assert.InRange(this.com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_TurnsServerFaultIntoComException()
        {
            this.Login();
            this.com.ActualizarSalidas("NM001");
            COMException ex = Assert.Throws<COMException>(() => this.com.ActualizarSalidas(""));
            Assert.Contains("Programa no indicado", ex.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AndGenerarRMT()
        {
            this.Login();
            object dataOut;
            this.com.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "ana", out dataOut);
            // Each program gets ".exe" plus a space and the parameters: "NM001" with "/p" gives
            // "NM001.exe /p".
            Assert.Equal(new object[] { "NM001.exe /p", "NM002.exe /p" }, (object[])dataOut);
            Assert.Equal(3, this.com.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsValueOrError()
        {
            this.Login();
            object dataOut;
            string error;
            // The server strips "SELECT " and evaluates "6*7" as a DataTable expression, whose
            // result type is not fixed, hence Convert.ToInt32.
            Assert.Equal(0, this.com.EjecutarSQL(new object[] { "SELECT 6*7" }, out dataOut, out error));
            Assert.Equal(42, Convert.ToInt32(((object[])dataOut)[0]));
            // Statements not starting with SELECT are caught on the server and reported as 1 with
            // the exception message.
            Assert.Equal(1, this.com.EjecutarSQL(new object[] { "UPDATE X" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ApplyUpdatesAndGetRecords_ReturnDbNullAndClearParams()
        {
            this.Login();
            object owner = null;
            int errors;
            // The server returns null here, so KGnPacda must hand back DBNull.Value in its place.
            Assert.Same(DBNull.Value, this.com.AS_ApplyUpdates("Cargos", Packet("1;Jefe\n2;Auxiliar"), 0, out errors, ref owner));
            object parameters = DBNull.Value;
            int recsOut;
            object records = this.com.AS_GetRecords("Cargos", -1, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal("1;Jefe\n2;Auxiliar", Text(records));
            Assert.Equal(2, recsOut);
            // Params went out as DBNull.Value and must come back as an empty string.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderCalls_ReadAndDeleteRecords()
        {
            this.Login();
            object owner = null;
            int errors;
            this.com.AS_ApplyUpdates("Sedes", Packet("1;Norte\n2;Sur"), 0, out errors, ref owner);
            Assert.Contains("Sedes", ((string)this.com.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, Convert.ToInt32(this.com.AS_GetParams("Sedes", ref owner)));
            // RowRequest keeps records starting with the row, so "2;" selects only "2;Sur";
            // DataRequest keeps records containing its first item.
            Assert.Equal("2;Sur", Text(this.com.AS_RowRequest("Sedes", Packet("2;"), 0, ref owner)));
            Assert.Equal("1;Norte", Text(this.com.AS_DataRequest("Sedes", new object[] { "Nor" })));
            object parameters = null;
            // Only DELETE is accepted; it clears the records, which the count of 0 then confirms.
            COMException ex = Assert.Throws<COMException>(() => this.com.AS_Execute("Sedes", "TRUNCATE", ref parameters, ref owner));
            Assert.Contains("Comando no admitido: TRUNCATE", ex.Message);
            this.com.AS_Execute("Sedes", "DELETE", ref parameters, ref owner);
            Assert.Equal(0, Convert.ToInt32(this.com.AS_GetParams("Sedes", ref owner)));
        }

        [Fact]
        public void DroppedConnection_ReconnectsReplaysLoginAndRetries()
        {
            this.Login();
            // The new host has no logged-in session, so the call below succeeds only if KGnPacda
            // reconnects, logs in again and retries.
            this.host.Abort();
            this.host = AppServer.Program.Open(this.port);
            object dataOut;
            string error;
            Assert.Equal(0, this.com.EjecutarSQL(new object[] { "SELECT 1+1" }, out dataOut, out error));
            Assert.Equal(2, Convert.ToInt32(((object[])dataOut)[0]));
        }

        [Fact]
        public void ProgramLogin_ReturnsOneWithErrorTextWhenServerIsGone()
        {
            this.Login();
            // With no server listening, login must report 1 and non-empty error text rather than
            // throw.
            this.host.Abort();
            object dataOut;
            string error;
            Assert.Equal(1, this.com.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // The fixture's Dispose calls it again afterwards, so a second Dispose must not throw
            // for this test to pass.
            this.com.Dispose();
            object dataOut;
            COMException ex = Assert.Throws<COMException>(() => this.com.Generic(DBNull.Value, out dataOut));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }
    }
}
