// Does the part of the Kactus desktop client (a COM host): creates KBiPavalBD.KBiPaval and calls it.
// Use: Cliente.exe servidor servicio usuario "sql" ["sql" ...]
using System;

namespace Cliente
{
    public static class Cliente
    {
        public static int Main(string[] args)
        {
            KBiPavalBD.KBiPaval servidor = new KBiPavalBD.KBiPaval();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string pStError;
            // ProgramLogin returning 1 is taken as a refused login: its error text is printed and
            // the program exits with code 1.
            if (servidor.ProgramLogin(new object[] { args[2], "" }, out datos, out pStError) == 1)
            {
                Console.WriteLine(pStError);
                return 1;
            }
            // Each argument from index 3 on runs as one SQL statement; with code 0, datos is an
            // array printed one element per line, and any other code prints pStError.
            for (int i = 3; i < args.Length; i++)
            {
                int codigo = servidor.EjecutarSQL(new object[] { args[i] }, out datos, out pStError);
                Console.WriteLine(args[i] + " -> " + codigo);
                if (codigo == 0)
                    foreach (object fila in (object[])datos)
                        Console.WriteLine(fila);
                else
                    Console.WriteLine(pStError);
            }
            // The provider names come through the Midas.IAppServer interface, so the cast needs
            // KBiPaval to implement it.
            Console.WriteLine("Proveedores:\n" + ((Midas.IAppServer)servidor).AS_GetProviderNames());
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            servidor.Dispose();
            return 0;
        }
    }
}
