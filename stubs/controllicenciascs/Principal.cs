// Stand-in for controllicenciascs (the client of a licence server): Principal with the methods
// Tablero Comercial calls. There is no licence server and no key here, so every call refuses.
using System;

namespace controllicenciascs
{
    public class Principal
    {
        public void llamadaInicial(string empresa, string producto, int numero, bool opcion) => Rechazar(empresa, producto);

        public void activacion(string empresa, string producto, int numero) => Rechazar(empresa, producto);

        public void revocar(string empresa, string producto) => Rechazar(empresa, producto);

        public void verificarEstadoInterno(string empresa, string producto) => Rechazar(empresa, producto);

        private static void Rechazar(string empresa, string producto) =>
            throw new UnauthorizedAccessException($"Licencia rechazada para {empresa}/{producto}: no hay servidor de licencias.");
    }
}
