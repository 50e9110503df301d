// Does a COM client's part: creates KNmUlppa, points it at the application server, logs in and
// makes one call of each member of IKNmUlppa and Midas.IAppServer, printing what each returns.
using System;
using KNmUlppaBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Builds the printable form of a value that has come back through the server, so that
        /// arrays and DBNull can be read on the console.
        /// </summary>
        static string Texto(object valor)
        {
            // DBNull gives "DBNull", an object[] is turned into text item by item (recursively, so
            // nested arrays keep their braces), and anything else goes through Convert.ToString,
            // which gives an empty string for null; for example {"a", {1, 2}} prints as
            // "{a,{1,2}}".
            return valor is DBNull ? "DBNull" : valor is object[] ? "{" + string.Join(",", Array.ConvertAll((object[])valor, Texto)) + "}" : Convert.ToString(valor);
        }

        static void Main(string[] args)
        {
            // With no argument the client goes to port 8010, the port that ServidorAplicacion.Main
            // listens on when it is given none.
            string direccion = args.Length > 0 ? args[0] : "localhost:8010";
            using (KNmUlppa kn = new KNmUlppa())
            {
                // The address has to be set before any call; "KNmUlppaWCF" is the path under which
                // ServidorAplicacion.Abrir opens its endpoint.
                kn.Set_Appserver(direccion, "KNmUlppaWCF");
                object datos, owner = null, parametros;
                string error;
                int n;
                // Logging in comes first because the server answers any other call with a fault
                // until a user has logged in.
                Console.WriteLine("ProgramLogin: " + kn.ProgramLogin(new object[] { "ADMIN", "clave" }, out datos, out error) + " " + Texto(datos) + " " + error);

                parametros = new object[] { "1001", 5 };
                Console.WriteLine("AS_GetRecords: " + Texto(kn.AS_GetRecords("dspEmpleados", 10, out n, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref owner)) + " RecsOut=" + n);
                object paquete = new byte[] { 1, 2, 3 };
                // The server hands the delta back as OwnerData, so owner is now the 3-byte packet
                // and the line ends with "3 bytes".
                Console.WriteLine("AS_ApplyUpdates: " + Texto(kn.AS_ApplyUpdates("dspEmpleados", paquete, -1, out n, ref owner)) + " ErrorCount=" + n + " OwnerData=" + ((byte[])owner).Length + " bytes");
                // Cleared so that the packet is not sent again as OwnerData by the calls that
                // follow.
                owner = null;
                Console.WriteLine("AS_DataRequest: " + Texto(kn.AS_DataRequest("dspCargos", new object[] { "GERENTE", 2 })));
                Console.WriteLine("AS_GetParams: " + Texto(kn.AS_GetParams("dspCargos", ref owner)));
                Console.WriteLine("AS_RowRequest: " + Texto(kn.AS_RowRequest("dspCargos", 7, 1, ref owner)));
                parametros = 2024;
                kn.AS_Execute("dspNomina", "UPDATE NOMINA SET ESTADO = 1", ref parametros, ref owner);
                Console.WriteLine("AS_Execute: Params=" + Texto(parametros));
                // The session records providers in order of first use, so this prints
                // "dspEmpleados,dspCargos,dspNomina".
                Console.WriteLine("AS_GetProviderNames: " + Texto(kn.AS_GetProviderNames()));

                // The tests expect DBNull to come back as a count of 1 and {""}, which prints as
                // "{}".
                Console.WriteLine("Generic: " + kn.Generic(DBNull.Value, out datos) + " " + Texto(datos));
                Console.WriteLine("EjecutarSQL: " + kn.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out datos, out error) + " " + Texto(datos) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
                kn.BuscarPathProgramaArreglo(new object[] { "NOMI0001" }, "P1", "A", "ADMIN", out datos);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
                Console.WriteLine("GenerarRMT: " + kn.GenerarRMT(new object[] { "RMT", 2024, 12 }));
                // AsignaEmpresa and ActualizarSalidas return nothing; the server writes them on
                // its own console.
                kn.AsignaEmpresa(new object[] { "EMP01" });
                Console.WriteLine("AsignaEmpresa: enviado");
                kn.ActualizarSalidas("NOMI0001");
                Console.WriteLine("ActualizarSalidas: enviado");
            }
        }
    }
}
