// Does the Delphi client's part: creates KNmElect, points it at the server, logs in and asks.
// Use: KNmElectCliente SERVER PORT USER PASSWORD
using System;
using System.Runtime.InteropServices;
using KNmElectBD;

var knm = new KNmElect();
try
{
    knm.Set_Appserver(args[0], args[1]);
    int resultado = knm.ProgramLogin(new object[] { args[2], args[3] }, out object dataOUT, out string txtError);
    // ProgramLogin gives 1 on rejection; only then is txtError read, and dataOUT is read only
    // otherwise.
    if (resultado == 1)
        Console.WriteLine("Ingreso rechazado: " + txtError);
    else
    {
        Console.WriteLine("Ingreso: " + resultado + " " + string.Join(" ", (object[])dataOUT));
        Console.WriteLine("Fecha del servidor: " + knm.BuscarFechaServidor());
        Console.WriteLine("Proveedores: " + knm.AS_GetProviderNames());
    }
}
catch (COMException ex)
{
    // Faults thrown by the server arrive here as COMException.
    Console.WriteLine("Error: " + ex.Message);
}
knm.Dispose();
