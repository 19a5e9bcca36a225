using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Tablero_Comercial.Domain
{
    internal class NamedPipeManager
    {
        /// <summary>
        /// This process is the pipe server: it writes first and then waits for one reply line, so
        /// the other side has to read before it writes.
        /// </summary>
        public async Task<ResultSdk> SendMessageAsync(string message)
        {
            // maxNumberOfServerInstances is 1, so a second call made while this one is still
            // waiting for a client fails to create the pipe.
            using (NamedPipeServerStream server = new NamedPipeServerStream("ServicioLogin",PipeDirection.InOut, 1, PipeTransmissionMode.Byte,PipeOptions.Asynchronous))
            {
                // Esperar la conexión del cliente
                await server.WaitForConnectionAsync();

                // Disposing the reader closes the pipe, and disposing the writer afterwards hits a
                // stream that is already closed.
                using (StreamReader reader = new StreamReader(server))
                using (StreamWriter writer = new StreamWriter(server) { AutoFlush = true })
                {
                    // Escribir el mensaje de forma asíncrona
                    await writer.WriteLineAsync(message);

                    // Leer el mensaje de forma asíncrona
                    string data = await reader.ReadLineAsync(); // Leer mensaje de forma asíncrona
                    // If the client disconnects, ReadLineAsync returns null, and a failed
                    // result is given instead of deserializing it.
                    if (data == null)
                        return new ResultSdk { Result = false };
                    return new JavaScriptSerializer().Deserialize<ResultSdk>(data);
                }
            }
        }
    }

    /// <summary>
    /// Reply from the login service, mapped from JSON by property name.
    /// </summary>
    public class ResultSdk
    {
        public bool Result { get; set; }
        public string Route { get; set; }
        public string Message { get; set; }
    }
}
