// Stand-in for the Kactus back-end service IKBiPavalWCF, which can't be had here: a console program
// that serves the contract of Reference.cs over net.tcp, one object per session, on one in-memory
// SQLite database shared while it runs. Every answer is computed from the call and the session.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KBiPavalBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiPavalWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKBiPavalWCF
    {
        static readonly SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
        string usuario;
        object empresa;

        public static void Main(string[] args)
        {
            string servidor = args.Length > 0 ? args[0] : "127.0.0.1:8523";
            string servicio = args.Length > 1 ? args[1] : "KBiPavalWCF";
            Abrir(servidor, servicio);
            Console.WriteLine("KBiPavalWCF escuchando en net.tcp://" + servidor + "/" + servicio);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Abrir(string servidor, string servicio)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKBiPavalWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + "/" + servicio);
            host.Open();
            return host;
        }

        private void Validar()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
        }

        private static List<object[]> Consultar(string sql, object[] valores)
        {
            int afectadas;
            return Consultar(sql, valores, out afectadas);
        }

        // Runs sql with its ? bound in order to the values ("" binds nothing); a database error is a fault.
        private static List<object[]> Consultar(string sql, object[] valores, out int afectadas)
        {
            lock (conexion)
            {
                if (conexion.State != System.Data.ConnectionState.Open)
                    conexion.Open();
                List<object[]> filas = new List<object[]>();
                try
                {
                    using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                    {
                        foreach (object valor in valores ?? new object[0])
                            if (!"".Equals(valor))
                                comando.Parameters.Add(new SqliteParameter { Value = valor });
                        using (SqliteDataReader lector = comando.ExecuteReader())
                        {
                            while (lector.Read())
                            {
                                object[] fila = new object[lector.FieldCount];
                                lector.GetValues(fila);
                                filas.Add(fila);
                            }
                            afectadas = lector.FieldCount > 0 ? -1 : lector.RecordsAffected;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
                return filas;
            }
        }

        private static string Texto(IEnumerable<object[]> filas)
        {
            List<string> lineas = new List<string>();
            foreach (object[] fila in filas)
                lineas.Add(string.Join("\t", fila));
            return string.Join("\n", lineas);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no indicado: no se puede iniciar la sesion";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            List<object> salida = new List<object> { usuario, empresa };
            salida.AddRange(pDataIN);
            pDataOUT = salida.ToArray();
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Console.WriteLine("Salida de " + usuario + " del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo => (object)(codigo + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                int afectadas;
                List<object[]> filas = Consultar((string)pDataIN[0], null, out afectadas);
                pDataOUT = afectadas < 0 ? filas.ConvertAll(fila => (object)Texto(new[] { fila })).ToArray() : new object[] { afectadas };
                return 0;
            }
            catch (FaultException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            List<object[]> filas = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            if (Count >= 0 && filas.Count > Count)
                filas.RemoveRange(Count, filas.Count - Count);
            RecsOut = filas.Count;
            return Texto(filas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Consultar(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return Texto(Consultar("select name from sqlite_master where type = 'table' order by name", null));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return Texto(Consultar("select name from pragma_table_info(?)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            return Texto(Consultar("select * from " + ProviderName, null).FindAll(fila => Convert.ToString(fila[0]) == Convert.ToString(Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return string.Join("\t", Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            List<string> errores = new List<string>();
            foreach (string linea in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] valores = linea.Split('\t');
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(", ", Array.ConvertAll(valores, v => "?")) + ")", valores);
                }
                catch (FaultException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }
    }
}
