/*
 * Round-trips the encrypted settings file through Configuracion. A seed JSON is encrypted with
 * Cs_cifrar, two properties are set through one instance, and all three values are read back from
 * a fresh instance. The test then checks the file's envelope and decrypts it directly. Any
 * existing file is saved first and is put back, or deleted, in finally, because the test writes to
 * the real shared path.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Tablero_Comercial.Properties;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>Properties.Configuracion: the encrypted settings file that holds the SQL Server connection.</summary>
    public class ConfiguracionTests
    {
        /// <summary>The file the settings are read from and written to, named as Configuracion names it.</summary>
        static readonly string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TALLETIX\\TableroComercial\\configuracion.json";

        [Fact]
        public void SettingWrittenToTheEncryptedFileIsReadBackByAnotherInstance()
        {
            string kept = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var config = new Configuracion();
            try
            {
                // Seeding usuarioSql shows that setting Servidor and Instancia rewrites the file
                // while keeping the keys they did not touch.
                File.WriteAllText(FilePath, config.Cs_cifrar("{\"servidor\":\"localhost\",\"usuarioSql\":\"sa\"}"));

                config.Servidor = "SRV01";
                config.Instancia = "COMPAC";
                // A fresh instance reads from the file, so the asserted values prove that the
                // setters persisted.
                var read = new Configuracion();

                Assert.Equal(("SRV01", "COMPAC", "sa"), (read.Servidor, read.Instancia, read.UsuarioSql));
                // Base64 of {"iv","value","mac"}: AES-256-CBC of the JSON, and an HMAC-SHA256 of iv + value.
                var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(FilePath))));
                // The MAC is recomputed over the iv and value strings concatenated, then compared
                // as lowercase hex without dashes.
                string mac = BitConverter.ToString(new HMACSHA256(new byte[32]).ComputeHash(Encoding.UTF8.GetBytes((string)payload["iv"] + (string)payload["value"])));
                Assert.Equal(mac.Replace("-", "").ToLower(), (string)payload["mac"]);
                Assert.Equal("SRV01", (string)JObject.Parse(read.Cs_descifrar(File.ReadAllText(FilePath)))["servidor"]);
            }
            finally
            {
                if (kept == null) File.Delete(FilePath); else File.WriteAllText(FilePath, kept);
            }
        }

        [Fact]
        public void TextNotInTheFileFormatIsRejected()
        {
            // Plain text that is not the Base64 envelope makes Cs_descifrar throw a plain
            // Exception whose message starts with "Error:".
            var error = Assert.Throws<Exception>(() => new Configuracion().Cs_descifrar("configuración en claro"));

            Assert.StartsWith("Error:", error.Message);
        }

        [Fact]
        public void EmptyTextStaysEmptyBothWays()
        {
            var config = new Configuracion();

            Assert.Equal(("", ""), (config.Cs_cifrar(""), config.Cs_descifrar("")));
        }
    }
}
