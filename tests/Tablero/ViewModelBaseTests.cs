/*
 * Checks that ArchivoAbierto returns false for a path whose file does not exist, built from a
 * random name in the temp folder.
 */
using System.IO;
using Tablero_Comercial.Core;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    public class ViewModelBaseTests
    {
        [Fact]
        public void AFileNotYetCreatedIsNotReportedAsOpen()
        {
            var missing = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));

            Assert.False(new ViewModelBase().ArchivoAbierto(missing));
        }
    }
}
