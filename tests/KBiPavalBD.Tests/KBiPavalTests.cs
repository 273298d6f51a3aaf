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
        object datos;
        string pStError;

        public KBiPavalTests()
        {
            servidor.Set_Appserver(Direccion, Servicio);
        }

        public void Dispose()
        {
            servidor.Dispose();
        }

        private int Entrar(string usuario)
        {
            return servidor.ProgramLogin(new object[] { usuario, "" }, out datos, out pStError);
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
    }
}
