/*
 * Exercises KBiPaval the way a COM client would, through its own methods and through
 * Midas.IAppServer, against Servidor hosted in this same process. The host is a static field
 * opened once when the class is first used, so every test shares it and the server's single
 * in-memory SQLite database; each test therefore creates tables under its own names. xUnit builds
 * a new instance for each test, so each test gets a fresh KBiPaval that the constructor points at
 * the host and that is disposed afterwards. Most tests call Entrar first, because every server
 * method except ProgramLogin and BuscarFechaServidor rejects calls made before a login.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBiPavalBD.Tests
{
    // Drives KBiPaval as the COM client does, against the stand-in back end opened on a loopback port.
    public class KBiPavalTests : IDisposable
    {
        const string Direccion = "127.0.0.1:18523";
        const string Servicio = "KBiPavalWCF";
        static ServiceHost host = KBiPavalWCF.Servidor.Abrir(Direccion, Servicio);
        readonly KBiPaval servidor = new KBiPaval();
        readonly Midas.IAppServer app;
        object datos;
        string pStError;
        /// <summary>
        /// dueno is passed by ref as OwnerData to each AS_ call, and cuenta receives RecsOut or
        /// ErrorCount.
        /// </summary>
        object dueno = null;
        int cuenta;

        public KBiPavalTests()
        {
            app = servidor;
            servidor.Set_Appserver(Direccion, Servicio);
        }

        public void Dispose()
        {
            servidor.Dispose();
        }

        /// <summary>
        /// Logs in with the user and an empty second element, leaving datos and pStError in the
        /// fields for the asserts.
        /// </summary>
        private int Entrar(string usuario)
        {
            return servidor.ProgramLogin(new object[] { usuario, "" }, out datos, out pStError);
        }

        /// <summary>
        /// Each statement must return 0, and datos keeps the output of the last one.
        /// </summary>
        private void Sql(params string[] sentencias)
        {
            foreach (string sentencia in sentencias)
                Assert.Equal(0, servidor.EjecutarSQL(new object[] { sentencia }, out datos, out pStError));
        }

        /// <summary>
        /// Closing the host ends every server session, so the next call meets the server's
        /// not-logged-in check; the static SQLite connection and its tables survive.
        /// </summary>
        private void Reabrir()
        {
            host.Close();
            host = KBiPavalWCF.Servidor.Abrir(Direccion, Servicio);
        }

        [Fact]
        public void Set_Appserver_AbreUnCanalNuevoAlServidorIndicado()
        {
            Entrar("ana");
            // No listener is on this port, so the call is expected to throw.
            Assert.ThrowsAny<Exception>(() => servidor.Set_Appserver("127.0.0.1:18599", Servicio));
            servidor.Set_Appserver(Direccion, Servicio);
            // The new channel has no session, so the server's not-started fault is expected to
            // surface as a COMException until Entrar runs again.
            Assert.Contains("La sesion no ha iniciado", Assert.Throws<COMException>(() => servidor.GenerarRMT(new object[0])).Message);
            Assert.Equal(0, Entrar("ana"));
        }

        [Fact]
        public void ProgramLogin_DevuelveElCodigoLosDatosYElError()
        {
            Assert.Equal(1, Entrar(""));
            Assert.Contains("Usuario no indicado", pStError);
            Assert.Equal(0, Entrar("ana"));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", pStError);
        }

        [Fact]
        public void LeerDatos_DelProveedor()
        {
            Entrar("ana");
            Sql("create table leer(id int, nombre text)", "insert into leer values (1, 'Ana')", "insert into leer values (2, 'Luis')");
            object parametros = DBNull.Value;
            Assert.Contains("leer", ((string)app.AS_GetProviderNames()).Split('\n'));
            // Count 1 trims the two rows to the first, so RecsOut is 1; the test expects a null
            // CommandText to read the whole table, as an empty one does on the server.
            Assert.Equal("1\tAna", app.AS_GetRecords("leer", 1, out cuenta, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, cuenta);
            Assert.Equal("id\nnombre", app.AS_GetParams("leer", ref dueno));
            // Row 2 matches the row whose first column, compared as text, is "2".
            Assert.Equal("2\tLuis", app.AS_RowRequest("leer", 2, 0, ref dueno));
            Assert.Equal("a\tb", app.AS_DataRequest("leer", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetRecords_EnvuelveUnSoloParametroYLoVacia()
        {
            Entrar("ana");
            Sql("create table filtrar(id int, nombre text)", "insert into filtrar values (1, 'Ana')", "insert into filtrar values (2, 'Luis')");
            object parametros = 2;
            // The lone value 2 binds to the ?; the test expects the ref Params to come back as an
            // empty string.
            Assert.Equal("2\tLuis", app.AS_GetRecords("filtrar", -1, out cuenta, 0, "select * from filtrar where id = ?", ref parametros, ref dueno));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void EscribirDatos_EnElProveedor()
        {
            Entrar("ana");
            Sql("create table escribir(id int, nombre text)");
            // Each line becomes one insert with one ? per tab-separated value; with no failures
            // the server returns null, which the test expects as DBNull.Value.
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("escribir", "1\tAna\n2\tLuis", -1, out cuenta, ref dueno));
            Assert.Equal(0, cuenta);
            object parametros = 1;
            app.AS_Execute("escribir", "delete from escribir where id = ?", ref parametros, ref dueno);
            parametros = DBNull.Value;
            Assert.Equal("2\tLuis", app.AS_GetRecords("escribir", -1, out cuenta, 0, "", ref parametros, ref dueno));
            // The insert into a missing table fails, so its message is the result and ErrorCount
            // is 1.
            Assert.Contains("no such table", (string)app.AS_ApplyUpdates("ninguna", "1", -1, out cuenta, ref dueno));
            Assert.Equal(1, cuenta);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            // Client and server run in this process, so one minute either side allows for the time
            // between the calls.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaLineaPorPrograma()
        {
            Entrar("ana");
            // The server builds code + ".exe " + params + user type + user for each program.
            servidor.BuscarPathProgramaArreglo(new object[] { "NOM01", "RHU02" }, "-p", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOM01.exe -p A ana", "RHU02.exe -p A ana" }, datos);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Entrar("luis");
            // The in-process server writes the exit line with Console.WriteLine, so console output
            // is captured, and the finally block restores it for the tests that follow.
            System.IO.TextWriter consola = Console.Out;
            System.IO.StringWriter salida = new System.IO.StringWriter();
            Console.SetOut(salida);
            try
            {
                servidor.ActualizarSalidas("NOM01");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("luis del programa NOM01", salida.ToString());
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            Entrar("ana");
            servidor.AsignaEmpresa(new object[] { "KACTUS" });
            // Generic returns usuario, empresa and then the inputs, so index 1 holds the company.
            servidor.Generic(new object[0], out datos);
            Assert.Equal("KACTUS", ((object[])datos)[1]);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            Entrar("ana");
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Generic_PasaLosDatosYDevuelveLaRespuesta()
        {
            Entrar("ana");
            Assert.Equal(2, servidor.Generic(new object[] { "a", 7 }, out datos));
            // The company was never assigned, so it is null; the return value is the number of
            // inputs.
            Assert.Equal(new object[] { "ana", null, "a", 7 }, datos);
        }

        [Fact]
        public void DatosDBNull_SeEnvianComoUnTextoVacio()
        {
            Entrar("ana");
            // DBNull is expected to arrive as one empty string, so the count is 1 and index 2,
            // after usuario and empresa, is "".
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal("", ((object[])datos)[2]);
            Assert.Equal("", app.AS_DataRequest("leer", DBNull.Value));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            Entrar("ana");
            // The select runs last, so datos holds its rows, each as tab-joined text.
            Sql("create table emp(id int, nombre text)", "insert into emp values (1, 'Ana')", "select * from emp");
            Assert.Equal(new object[] { "1\tAna" }, datos);
            // EjecutarSQL reports a server SQL error as code 1 with the message, not as an
            // exception.
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "select * from nada" }, out datos, out pStError));
            Assert.Contains("no such table: nada", pStError);
        }

        [Fact]
        public void FallaDelServidor_EsUnaCOMExceptionConSuMensaje()
        {
            Entrar("ana");
            object parametros = DBNull.Value;
            COMException ex = Assert.Throws<COMException>(() => app.AS_GetRecords("nada", -1, out cuenta, 0, null, ref parametros, ref dueno));
            Assert.Contains("no such table: nada", ex.Message);
        }

        [Fact]
        public void SesionPerdida_EntraOtraVezYRepite()
        {
            Entrar("ana");
            // Every Reabrir drops the session, yet both kinds of call must succeed, so the test
            // expects KBiPaval to log in again and repeat the call.
            for (int i = 0; i < 10; i++)
            {
                Reabrir();
                Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 'x' || " + i }, out datos, out pStError));
                Assert.Equal(new object[] { "x" + i }, datos);
                Reabrir();
                object parametros = DBNull.Value;
                // CommandText is given, so that query runs; || joins text in SQLite.
                Assert.Equal("x" + i, app.AS_GetRecords("", -1, out cuenta, 0, "select 'x' || " + i, ref parametros, ref dueno));
            }
        }

        [Fact]
        public void SesionPerdida_ConEntradaRechazada_EsUnaCOMExceptionConElTexto()
        {
            // The login was refused, so logging in again after the session is lost also fails, and
            // the test expects the login error text.
            Entrar("");
            Reabrir();
            COMException ex = Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "select 1" }, out datos, out pStError));
            Assert.Contains("Usuario no indicado", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Assert.Equal(0, Entrar("ana"));
            // The fixture's Dispose calls it a second time when the test ends.
            servidor.Dispose();
            Assert.Throws<COMException>(() => servidor.GenerarRMT(new object[] { "a" }));
        }
    }
}
