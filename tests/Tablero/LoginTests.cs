/*
 * Expects AuthenticateUser to return false and to set the registry-path message when no install
 * path for the commercial product is found in the registry.
 */
using System.Net;
using Tablero_Comercial.Data.Repositories;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    public class LoginTests
    {
        [Fact]
        public void LogInWithoutTheInstalledProductFailsWithAMessage()
        {
            string message = null;

            Assert.False(new UserRepository().AuthenticateUser(new NetworkCredential("SUPERVISOR", ""), ref message));
            Assert.Equal("No se encontró la ruta de CONTPAQ I COMERCIAL en el registro.", message);
        }
    }
}
