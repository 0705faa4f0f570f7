using System;
using System.Linq;
using KEd3pircBD;

// Does the COM client's part: creates KEd3pirc as the client would, logs in and makes two calls.
// Arguments: host port user password [values for Generic...]
class Program
{
    static int Main(string[] args)
    {
        KEd3pirc servidor = new KEd3pirc();
        servidor.Set_Appserver(args[0], args[1]);
        object datos;
        string error;
        int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
        Console.WriteLine("ProgramLogin: " + resultado);
        if (resultado != 0)
        {
            Console.WriteLine(error);
            servidor.Dispose();
            return 1;
        }
        Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
        object[] valores = args.Skip(4).ToArray<object>();
        object respuesta;
        resultado = servidor.Generic(valores.Length > 0 ? valores : (object)DBNull.Value, out respuesta);
        Console.WriteLine("Generic: " + resultado + " {" + string.Join(", ", (object[])respuesta) + "}");
        servidor.Dispose();
        return 0;
    }
}
