/*
 * Keeps the application's settings in an encrypted JSON file under the common application data
 * folder, and logs errors to daily text files beside it. Cargar must run first: it creates the
 * folders, opens them to the Everyone group, and writes defaults or merges them into an existing
 * file. Each string property then goes through LeerValor or EscribirValor, which read, decrypt and
 * parse the whole file on every get and re-encrypt and rewrite it on every set. Cs_cifrar and
 * Cs_descifrar wrap text in a base64 JSON envelope holding an IV, AES-CBC ciphertext and an HMAC,
 * all under the one Key. Read and write failures are passed to GuardarError instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Tablero_Comercial.Properties
{
    class Configuracion
    {
        /// <summary>
        /// Name of the per-program subfolder. The settings file and the error log folder both sit
        /// under it.
        /// </summary>
        private static string SystemName = "TableroComercial";


        /// <summary>
        /// Used for text-to-byte conversion everywhere: plaintext, the envelope JSON and the HMAC
        /// input.
        /// </summary>
        private static Encoding codificacion = Encoding.UTF8;

        /// <summary>
        /// No value is cached, so each get decrypts the file again and each set rewrites it
        /// completely. The other properties work the same way.
        /// </summary>
        public string Servidor { get { return LeerValor("servidor"); } set { EscribirValor("servidor", value); } }
        public string Instancia { get { return LeerValor("instancia"); } set { EscribirValor("instancia", value); } }
        public string BaseDeDatos { get { return LeerValor("baseDeDatos"); } set { EscribirValor("baseDeDatos", value); } }
        public string UsuarioSql { get { return LeerValor("usuarioSql"); } set { EscribirValor("usuarioSql", value); } }
        public string ContrasenaSql { get { return LeerValor("contrasenaSql"); } set { EscribirValor("contrasenaSql", value); } }
        public string ConexionSql { get { return LeerValor("conexionSql"); } set { EscribirValor("conexionSql", value); } }
        public string ConexionCorrecta { get { return LeerValor("conexionCorrecta"); } set { EscribirValor("conexionCorrecta", value); } }

        /// <summary>
        /// A single key serves both as the AES key and as the HMAC key.
        /// </summary>
        readonly byte[] Key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        internal void Cargar()
        {
            //CREAR CARPETAS SI NO EXISTEN
            string pathProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // CreateDirectory does nothing if the folder already exists, so Cargar can run again
            // without error.
            Directory.CreateDirectory(pathProgramData + "\\TALLETIX");
            string pathCS = Path.Combine(pathProgramData, "TALLETIX");
            Directory.CreateDirectory(pathCS + "\\" + SystemName);
            string pathConfigSystem = Path.Combine(pathCS, SystemName);

            DirectoryInfo dInfo = new DirectoryInfo(pathConfigSystem);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Grants Everyone full control on the settings folder. The inherit flags pass the rule
            // to files and subfolders created inside it.
            dSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);

            string jsonFileConfig = pathConfigSystem + "\\configuracion.json";
            //CARGAR PLANTILLA DE CONFIGURACION PREDEFINIDA
            var cofiguracionPredefinida = new
            {
                servidor = "localhost",
                instancia = "",
                baseDeDatos = "CompacWAdmin",
                usuarioSql = "sa",
                contrasenaSql = "",
                conexionSql = "",
                conexionCorrecta = "false"
            };
            //CREAR EL ARCHIVO SI NO EXISTE
            if (!File.Exists(jsonFileConfig))
            {
                // Dispose releases the handle from File.Create so that WriteAllText can open the
                // same file right after.
                File.Create(jsonFileConfig).Dispose();

                //GUARDAR CONFIGURACION PREDEFINIDA
                string configDatabasesDeserialize = JsonConvert.SerializeObject(cofiguracionPredefinida);
                // Defaults are stored encrypted as well, so LeerValor can always decrypt what
                // Cargar wrote.
                string cifrado = Cs_cifrar(configDatabasesDeserialize);
                //cifrado de informacion
                File.WriteAllText(jsonFileConfig, cifrado);
            }
            else
            {
                //DESCIFRADO DEL ARCHIVO
                string configDatabasesRead = File.ReadAllText(jsonFileConfig);
                //descifrado de la informacion
                string d = Cs_descifrar(configDatabasesRead);
                // Without a type argument the result is a JObject. The implicit conversion below
                // relies on JObject implementing IDictionary<string, JToken>.
                dynamic objConfig = JsonConvert.DeserializeObject(d);
                //serializar predeterminados
                dynamic con_predefinidoProps = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(cofiguracionPredefinida));
                //convertir archivos en diccionarios
                IDictionary<string, JToken> con_predefinido = objConfig;
                // Union lists the stored pairs before the defaults. Grouping by key and taking
                // First therefore keeps stored values and fills in only missing keys. For example,
                // stored {servidor:"srv1"} yields servidor "srv1" plus the default values for the
                // other six keys. Keys found only in the stored file are also kept.
                IDictionary<string, JToken> con_predefinidoNew = con_predefinidoProps;
                //combinar los diccionarios
                var combination = (from kvp in con_predefinido.Union(con_predefinidoNew)
                                   group kvp by kvp.Key into kvp
                                   select kvp.First())
                                          .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                //Serializar la combinacion a Json
                string jsonD = JsonConvert.SerializeObject(combination);
                // The merged file is written back in compact form. EscribirValor writes it
                // indented.
                string cifrado = Cs_cifrar(jsonD);
                //cifrado de informacion
                File.WriteAllText(jsonFileConfig, cifrado);
            }
        }

        //LEER CONFIGURACION
        private string LeerValor(string llave)
        {
            // Stays "" if reading, decrypting or parsing fails, so callers get an empty string and
            // not an exception.
            string valor = "";
            try
            {
                // Builds the same path Cargar creates. If Cargar has not run yet, the read fails
                // and the error is logged.
                string pathConfigSystem = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TALLETIX\\" + SystemName + "\\configuracion.json";

                string configDatabasesRead = System.IO.File.ReadAllText(pathConfigSystem);
                dynamic objConfig = JsonConvert.DeserializeObject(Cs_descifrar(configDatabasesRead));

                // The JToken from the dynamic indexer is converted to string on assignment.
                valor = objConfig[llave];
            }
            catch (Exception e)
            {
                // If GuardarError itself throws, that exception leaves LeerValor, because it is
                // raised inside the catch.
                GuardarError(e.ToString());
            }
            return valor;
        }

        //ESCRIBIR CONFIGURACION
        private void EscribirValor(string llave, string valor)
        {
            // Read-modify-write of the whole file. Two writers at the same time could each
            // overwrite the other's change.
            try
            {
                //LEER ARCHIVO
                string pathConfigSystem = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TALLETIX\\" + SystemName + "\\configuracion.json";

                //DESCIFRADO DEL ARCHIVO
                string configDatabasesRead = System.IO.File.ReadAllText(pathConfigSystem);
                //descifrado de la informacion
                string d = Cs_descifrar(configDatabasesRead);
                dynamic objConfig = JsonConvert.DeserializeObject(d);

                // Overwrites an existing key, or adds it if it is absent.
                objConfig[llave] = valor;

                string configDatabasesDeserialize = JsonConvert.SerializeObject(objConfig, Newtonsoft.Json.Formatting.Indented);
                //cifrado de informacion
                string cifrado = Cs_cifrar(configDatabasesDeserialize);
                File.WriteAllText(pathConfigSystem, cifrado);
            }
            catch (Exception e)
            {
                GuardarError(e.ToString());
            }
        }


        #region Cifrado y descifrado
        /// <summary>
        /// Reverses Cs_cifrar: base64 to UTF-8 JSON {iv, value, mac}, then AES-256-CBC with PKCS7
        /// padding. Empty input returns "" without any decryption.
        /// </summary>
        public string Cs_descifrar(string texto)
        {
            if (texto.Length > 0)
            {
                try
                {
                    Console.WriteLine("TEXTO: " + texto);
                    RijndaelManaged cryptor = new RijndaelManaged()
                    {
                        KeySize = 256,
                        BlockSize = 128,
                        Padding = PaddingMode.PKCS7,
                        Mode = CipherMode.CBC,
                        Key = Key
                    };

                    // The outer base64 decodes to the envelope JSON, not yet to ciphertext.
                    byte[] desencriptado = Convert.FromBase64String(texto);
                    string json = codificacion.GetString(desencriptado);

                    JavaScriptSerializer dser = new JavaScriptSerializer();
                    Dictionary<string, string> payload = dser.Deserialize<Dictionary<string, string>>(json);

                    // Each message carries its own IV, set here before the decryptor is made.
                    cryptor.IV = Convert.FromBase64String(payload["iv"]);

                    var decryptor = cryptor.CreateDecryptor(cryptor.Key, cryptor.IV);
                    var value = Convert.FromBase64String(payload["value"]);

                    // TransformFinalBlock removes the PKCS7 padding. A wrong key or damaged data
                    // normally fails here and is rethrown below.
                    return codificacion.GetString(decryptor.TransformFinalBlock(value, 0, value.Length));

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error:" + e.Message);
                    // Only the message is kept, so callers see a plain Exception whatever the
                    // original type was.
                    throw new Exception("Error:" + e.Message);
                }
            }
            else
            {
                return "";
            }

        }
        /// <summary>
        /// Returns base64(JSON{iv, value, mac}). Empty text returns "", which Cs_descifrar also
        /// maps back to "".
        /// </summary>
        public string Cs_cifrar(string texto)
        {
            if (texto.Length > 0)
            {
                try
                {
                    RijndaelManaged cryptor = new RijndaelManaged()
                    {
                        KeySize = 256,
                        BlockSize = 128,
                        Padding = PaddingMode.PKCS7,
                        Mode = CipherMode.CBC,
                        Key = Key
                    };

                    // A new random IV on every call, so encrypting the same text twice gives
                    // different output.
                    cryptor.GenerateIV();

                    var encryptor = cryptor.CreateEncryptor(cryptor.Key, cryptor.IV);

                    var value = codificacion.GetBytes(texto);

                    string value_enc = Convert.ToBase64String(encryptor.TransformFinalBlock(value, 0, value.Length));

                    string mac = "";
                    // HMAC-SHA256 over base64(IV) joined with base64(ciphertext). The 32-byte hash
                    // becomes 64 lowercase hex characters once the dashes are removed.
                    mac = BitConverter.ToString(HmacSHA256(Convert.ToBase64String(cryptor.IV) + value_enc, Key)).Replace("-", "").ToLower();

                    var finalVar = new Dictionary<string, object>
                    {
                        { "iv", Convert.ToBase64String(cryptor.IV) },
                        { "value", value_enc },
                        { "mac", mac }
                };

                    JavaScriptSerializer ser = new JavaScriptSerializer();

                    // The envelope is base64-encoded again, so the file holds one base64 string.
                    string pASE64 = Convert.ToBase64String(codificacion.GetBytes(ser.Serialize(finalVar)));
                    return pASE64;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error:" + e.Message);
                    throw new Exception("Error:" + e.Message);
                }
            }
            else
            {
                return "";
            }

        }
        /// <summary>
        /// Hashes the UTF-8 bytes of data. The using block disposes the HMAC object after each
        /// call.
        /// </summary>
        private static byte[] HmacSHA256(string data, byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(codificacion.GetBytes(data));
            }
        }
        #endregion

        //GUARDAR REGISTRO ERRORES
        public void GuardarError(string error)
        {
            // Repeats the folder creation from Cargar, so logging works even if Cargar never ran.
            string pathProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Directory.CreateDirectory(pathProgramData + "\\TALLETIX");
            string pathCS = Path.Combine(pathProgramData, "TALLETIX");
            Directory.CreateDirectory(pathCS + "\\" + SystemName);
            string pathConfigSystem = Path.Combine(pathCS, SystemName);
            // Errors go into a registroErrores subfolder, which gets the same Everyone rule below.
            Directory.CreateDirectory(pathConfigSystem + "\\registroErrores");
            string pathRegistroErrores = Path.Combine(pathConfigSystem, "registroErrores");

            DirectoryInfo dInfoR = new DirectoryInfo(pathRegistroErrores);
            DirectorySecurity dSecurityR = dInfoR.GetAccessControl();
            SecurityIdentifier everyoneR = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            dSecurityR.AddAccessRule(new FileSystemAccessRule(everyoneR, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfoR.SetAccessControl(dSecurityR);

            // One file per day, named Year_Month_Day.txt. Month and day are not zero-padded, so
            // single-digit values give shorter names.
            string txtFileError = pathRegistroErrores + "\\" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + ".txt";
            //SI EL ARCHIVO NO EXISTE LO CREAMOS
            if (!File.Exists(txtFileError))
            {
                // Creating the file first is not strictly needed, because the StreamWriter in
                // append mode also creates a missing file.
                File.Create(txtFileError).Dispose();
            }

            //ESCRIBIR EN EL ARCHIVO
            StreamWriter stream = new StreamWriter(txtFileError, true);
            // Each entry is a time line, the full exception text, and a long asterisk separator
            // line so entries stay apart in the same daily file.
            string registroFinal = DateTime.Now.ToString("HH:mm:ss") + "\n" + error + "\n******************************************************************************************************************************************************";
            stream.WriteLine(registroFinal);
            // Close flushes and releases the file. It is not in a finally block, so an exception
            // from WriteLine would skip it.
            stream.Close();
        }
    }
}
