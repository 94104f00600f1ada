// The COM client's part: Example.exe HOST PORT USER PASSWORD PROVIDER
using System;
using KNmDesprBD;

static class Example
{
    static int Main(string[] args)
    {
        // The client is created outside the try so that the finally block can dispose it on every
        // path, including the early return with exit code 1 when the login fails.
        KNmDespr locServidor = new KNmDespr();
        try
        {
            // Set_Appserver has to come before any other call, because a call on a client that has
            // none throws COMException; args[0] is the host and args[1] is the port.
            locServidor.Set_Appserver(args[0], args[1]);
            object locSalida;
            string locError;
            int locCodigo = locServidor.ProgramLogin(new object[] { args[2], args[3] }, out locSalida, out locError);
            Console.WriteLine("ProgramLogin: " + locCodigo + " " + locError);
            if (locCodigo != 0) return 1;

            locServidor.AsignaEmpresa(new object[] { "EMPRESA01" });
            Console.WriteLine("BuscarFechaServidor: " + locServidor.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: " + locServidor.AS_GetProviderNames());

            object locOwnerData = "";
            int locErrores, locRegistros;
            // args[4] names the provider, which must be one that the server lists, or the server's
            // fault comes back as a COMException.
            object locResultado = locServidor.AS_ApplyUpdates(args[4], new byte[] { 1, 2, 3 }, 0, out locErrores, ref locOwnerData);
            Console.WriteLine("AS_ApplyUpdates: " + locResultado.GetType().Name + ", errores " + locErrores);

            object locParams = DBNull.Value;
            // A DBNull Params still reaches the server as one parameter, so locRegistros prints 1,
            // and the cast to byte[] assumes the provider holds the packet that the call above
            // stored.
            byte[] locPaquete = (byte[])locServidor.AS_GetRecords(args[4], -1, out locRegistros, 0, "SELECT * FROM " + args[4], ref locParams, ref locOwnerData);
            Console.WriteLine("AS_GetRecords: " + BitConverter.ToString(locPaquete) + ", " + locRegistros + " parametro(s)");

            locCodigo = locServidor.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM " + args[4] }, out locSalida, out locError);
            Console.WriteLine("EjecutarSQL: " + locCodigo + " " + ((object[])locSalida)[0]);
            return 0;
        }
        finally
        {
            locServidor.Dispose();
        }
    }
}
