/*
 * Reads company lists, user permissions, user level, report years and company parameters from SQL
 * Server, and creates the service database and its support tables with seed rows. Each method
 * builds its own connection: some use a SqlConfig filled from the json settings and aimed at
 * RepositorioAdminPAQ or CSI_Servicio, others use the parameterless GetConnection. Several methods
 * write no return value and instead store what they read in static RuntimeEnvironment properties
 * for the rest of the program. Every query failure is caught and logged through json.GuardarError,
 * first the SQL text and then the method name with the message. The sql field isn't declared
 * locally, and each method sets it before running its query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database.Comercial;
using Tablero_Comercial.Entities.Domain;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Tablero_Comercial.Entities.Database;

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Repository used through ICompanyRepository. The work is synchronous, and the results are
    /// wrapped in completed tasks, except for the table-creation methods, which await ExecuteQuery.
    /// </summary>
    class CompanyRepository : RepositoryBase, ICompanyRepository
   {
        /// <summary>
        /// Returns the companies ordered by name. On any failure it returns null rather than an
        /// empty list, so a caller can tell an error apart from a list with no companies.
        /// </summary>
        public Task<List<Company>> GetAllCompanies()
        {

            List<Company> list = new List<Company>();
            // The filter CIDEMPRESA > 1 leaves out the rows with ids 0 and 1.
            string sql = @"select CIDEMPRESA, CNOMBREEMPRESA, CRUTADATOS 
                            from Empresas where CIDEMPRESA > 1 order by CNOMBREEMPRESA";

            // Only this method builds its SqlConfig from json.BaseDeDatos; the other explicit
            // configs name a fixed database.
            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = json.BaseDeDatos,
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };


            SqlConnection connection = GetConnection(sqlConfig);

            bool exito = true;
            try
            {
                // A null list from GetList is replaced by an empty one before ConvertAll, so no
                // rows gives an empty result instead of an exception.
                list = (GetList<CompanyDB>(sql, connection) ?? new List<CompanyDB>()).
                    ConvertAll<Company>(x => x.ToDomain());

            }
            catch (System.Exception ex)
            {
                exito = false;
                // The SQL text is logged first and the method name with the message second, the
                // same pair every method in this class writes.
                json.GuardarError(sql);
                json.GuardarError("GetAllCompanies:\n" + ex.Message);

            }
            // Setting the list to null on failure is the signal that separates this method from
            // the others, which return an empty list when they fail.
            if (!exito) { list = null; }

            return Task.FromResult(list);
        }

        // trae las bases de datos que tiene el usuario tengan el permiso o no
        public Task<List<string>> GetUserCompanies()
        {

            List<string> list = new List<string>();
            // Returns the PROCESO values that are enabled (Estado > 0) for system '5' at the
            // access level of the configured UserSDK user. The comparison Proceso >= 'E' is a
            // string comparison, so it keeps every code that sorts at or after 'E'.
            string sql = @"select p.PROCESO
                            from CAC20000 p
                            where  p.IdSistema = '5'  
                            and p.Nivel = (select NIVEL from CAC10000 where CLAVE = '" + EscapeSqlValue(Tablero_Comercial.Properties.Settings.Default.UserSDK) + @"') 
                            and p.Proceso >= 'E' and p.Estado > 0
                            Order by  p.PROCESO";

            // The level and process tables are read from RepositorioAdminPAQ, not from the company
            // database.
            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "RepositorioAdminPAQ",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };


            SqlConnection connection = GetConnection(sqlConfig);

            try
            {
                // If the query throws, the initial empty list is returned.
                list = GetListString(sql, connection);

            }
            catch (System.Exception ex)
            {

                json.GuardarError(sql);
                json.GuardarError("GetUserCompanies:\n" + ex.Message);

            }

            return Task.FromResult(list);
        }

        // carga los nombres de los documentos
        public Task<List<ModelDocument>> GetModelDocuments()
        {
            // Each Value is a comma-separated list of document ids. The combined entries are
            // unions of the single ones, so "Facturas / Devolución" = "4,5" joins Facturas (4)
            // with Devolución sobre Venta (5).
            List<ModelDocument> values = new List<ModelDocument>
            {
                new ModelDocument()
                {
                    Name = "(Todos)",
                    Value = "3,4,5,6"
                },
                new ModelDocument()
                {
                    Name = "Facturas",
                    Value = "4"
                },
                new ModelDocument()
                {
                    Name = "Devolución sobre Venta",
                    Value = "5"
                },
                new ModelDocument()
                {
                    Name = "Facturas / Devolución",
                    Value = "4,5"
                },
                new ModelDocument()
                {
                    Name = "Remisión",
                    Value = "3"
                },
                new ModelDocument()
                {
                    Name = "Devolución sobre Remisión",
                    Value = "6"
                },
                new ModelDocument()
                {
                    Name = "Remisión / Devolución",
                    Value = "3,6"
                }
            };
            return Task.FromResult(values);
        }

        // carga los nombres de los documentos
        public Task<List<ModelDocument>> GetModelDocumentsInPair()
        {
            List<ModelDocument> values = new List<ModelDocument>
            {
                new ModelDocument()
                {
                    Name = "(Todos)",
                    Value = "3,4,5,6"
                },
                new ModelDocument()
                {
                    Name = "Facturas / Devolución",
                    Value = "4,5"
                },
                new ModelDocument()
                {
                    Name = "Remisión / Devolución",
                    Value = "3,6"
                }
            };
            return Task.FromResult(values);
        }

        // Retorna los meses para agregar en la unidad periodo del reporte principal
        public Task<List<PeriodMonth>> GetPeriodMonths()
        {
            List<PeriodMonth> list = new List<PeriodMonth>();

            // The counter always equals i, so the Ids run from 1 to 12 in calendar order.
            int contToValueUnitOfMeasure = 1;
            for(int i = 1; i <= 12; i++)
            {
                // Month names follow the current culture; under Spanish, Id 1 gets "enero" and Id
                // 12 gets "diciembre".
                list.Add(new PeriodMonth()
                {
                    Id = contToValueUnitOfMeasure,
                    Month = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i)
                });
                contToValueUnitOfMeasure++;
            }

            return Task.FromResult(list);
        }

        // Retorna los años para agregar en la unidad Periodo del reporte principal
        public Task<List<AnnualExercise>> GetYears()
        {
            List<AnnualExercise> list = new List<AnnualExercise>();

            // Reads the fiscal years in ascending order from admEjercicios.
            sql = "select CIDEJERCICIO, CEJERCICIO from admEjercicios order by CEJERCICIO";

            // Uses the parameterless connection, not one of the explicit RepositorioAdminPAQ or
            // CSI_Servicio configs.
            SqlConnection connection = GetConnection();

            try
            {
                List<AdmEjercicio> listADM = GetList<AdmEjercicio>(sql,connection);
                if (listADM != null)
                {
                    list = listADM.ConvertAll(x => x.ToDomain());
                }
                
            }
            catch (System.Exception ex)
            {

                json.GuardarError(sql);
                json.GuardarError("GetYears\n" + ex.Message);

            }


            return Task.FromResult(list);
        }

        // Valida los permisos del reporte
        public Task ValidatePermission(string user)
        {
           
            // This list stays empty if the query fails or returns null, and in that case the loop
            // below changes no flag.
            List<CAC20000> list = new List<CAC20000>();

            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "RepositorioAdminPAQ",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            // The inner join with CAC40000 keeps only processes that also appear there. The user
            // key is escaped before it goes into the literal.
            sql = @"select p.PROCESO, p.ESTADO
            from CAC20000  as p 
            inner join CAC10000 as u on u.NIVEL = p.NIVEL
            inner join CAC40000 d on p.PROCESO = d.IDPROCESO
            where p.PROCESO in ('21305', '21300', '21294', '21291')
            and u.CLAVE = '"+EscapeSqlValue(user)+"'";

            SqlConnection connection = GetConnection(sqlConfig);

            try
            {
                // A null result leaves the empty list in place.
                List<CAC20000> listPermisos = GetList<CAC20000>(sql, connection);
                if (listPermisos != null)
                {
                     list = listPermisos;
                }

            }
            catch (System.Exception ex)
            {

                json.GuardarError(sql);
                json.GuardarError("ValidatePermission\n" + ex.Message);

            }

            // Only rows that come back set a flag, so a permission with no row keeps whatever
            // value RuntimeEnvironment already held. If a process appears twice, the last row
            // wins.
            foreach(CAC20000 item in list)
            {
                // Trim lets codes stored with padding still match the case labels; any other code
                // is ignored.
                switch (item.PROCESO.Trim())
                {
                    case "21291":
                        // A positive ESTADO grants the permission, and zero or a negative value
                        // revokes it.
                        RuntimeEnvironment.AccessSystemPermission = item.ESTADO > 0;
                        break;

                    case "21294":
                        RuntimeEnvironment.ShoppingReportAccess = item.ESTADO > 0;
                        break;

                    case "21300":
                        RuntimeEnvironment.KardexReportAccess = item.ESTADO > 0;
                        break;

                    case "21305":
                        RuntimeEnvironment.SalesUtilityAccess = item.ESTADO > 0;
                        break;
                }
            }

            return Task.CompletedTask;
        }

        // trae el nivel de usuario
        public Task<int> GetNivelUser(string user)
        {
            // Stays 0 when the user isn't found or the query fails, so callers can't tell a
            // level-0 user from a missing one.
            int nivel = 0;

            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "RepositorioAdminPAQ",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            // Matches on CLAVE, the same key column used in GetUserCompanies and
            // ValidatePermission.
            sql = @"select IDUSUARIO, NIVEL, CLAVE from CAC10000 where CLAVE = '"+EscapeSqlValue(user)+"'";

            SqlConnection connection = GetConnection(sqlConfig);

            try
            {
                 CAC10000 user_ = Get<CAC10000>(sql, connection);
                if (user_ != null)
                {
                    CAC10000 item = user_;
                    nivel = item.NIVEL;
                    // As a side effect, a found user also sets the global user id.
                    RuntimeEnvironment.IdUser = item.IDUSUARIO;
                }

            }
            catch (System.Exception ex)
            {

                json.GuardarError(sql);
                json.GuardarError("GetNivelUser\n" + ex.Message);

            }




            // RuntimeEnvironment.IdUser is changed only when a row is found; otherwise it keeps
            // its earlier value.
            return Task.FromResult(nivel);
        }

        // trae los decimales en unidades
        public Task GetDecimalCompany()
        {
            // The parameters come from AdmParametros through the parameterless connection. When
            // the query returns null or fails, this new instance is the one read below.
            AdmParametro data = new AdmParametro();
            sql = @"select CDECIMALESUNIDADES, CDECIMALESPRECIOVENTA, CDECIMALESCOSTOS, 
                    CNOMBREIMPUESTO1, CNOMBREIMPUESTO2, CIMPUESTO1, CIMPUESTO2,
                    CNOMBRELISTA1, CNOMBRELISTA2, CNOMBRELISTA3, CNOMBRELISTA4, CNOMBRELISTA5, 
                    CNOMBRELISTA6, CNOMBRELISTA7, CNOMBRELISTA8, CNOMBRELISTA9, CNOMBRELISTA10, CPRECIOSCONIVA
                    from AdmParametros";

            SqlConnection connection = GetConnection();

            try
            {
                AdmParametro  data_ = Get<AdmParametro>(sql, connection);
                if(data_ != null)
                {
                    data = data_;
                }
                

            }
            catch (System.Exception ex)
            {

                json.GuardarError(sql);
                json.GuardarError("GetDecimalCompany\n" + ex.Message);

            }

            // The decimal counts, tax names and tax values are copied directly onto
            // RuntimeEnvironment.
            RuntimeEnvironment.CostDecimals = data.CDECIMALESCOSTOS;
            RuntimeEnvironment.PriceDecimals = data.CDECIMALESPRECIOVENTA;
            RuntimeEnvironment.UnitsDecimals = data.CDECIMALESUNIDADES;

            RuntimeEnvironment.NameTax1 = data.CNOMBREIMPUESTO1;
            RuntimeEnvironment.NameTax2 = data.CNOMBREIMPUESTO2;
            RuntimeEnvironment.CompanyTax1 = data.CIMPUESTO1;
            RuntimeEnvironment.CompanyTax2 = data.CIMPUESTO2;

            // The ten CNOMBRELISTA columns map to indexes 0–9 in order, with trailing spaces
            // removed. For example, CNOMBRELISTA1 goes to NameListPrice[0].
            RuntimeEnvironment.NameListPrice[0] = data.CNOMBRELISTA1.TrimEnd();
            RuntimeEnvironment.NameListPrice[1]= data.CNOMBRELISTA2.TrimEnd();
            RuntimeEnvironment.NameListPrice[2]= data.CNOMBRELISTA3.TrimEnd();
            RuntimeEnvironment.NameListPrice[3]= data.CNOMBRELISTA4.TrimEnd();
            RuntimeEnvironment.NameListPrice[4]= data.CNOMBRELISTA5.TrimEnd();
            RuntimeEnvironment.NameListPrice[5]= data.CNOMBRELISTA6.TrimEnd();
            RuntimeEnvironment.NameListPrice[6]= data.CNOMBRELISTA7.TrimEnd();
            RuntimeEnvironment.NameListPrice[7]= data.CNOMBRELISTA8.TrimEnd();
            RuntimeEnvironment.NameListPrice[8]= data.CNOMBRELISTA9.TrimEnd();
            RuntimeEnvironment.NameListPrice[9]= data.CNOMBRELISTA10.TrimEnd();
            // CPRECIOSCONIVA is turned into a flag with Convert.ToBoolean.
            RuntimeEnvironment.PriceIva = Convert.ToBoolean(data.CPRECIOSCONIVA);

            return Task.CompletedTask;
        }

        // crea la base de datos de Servicio
        public async Task<bool> CreateDataBaseService()
        {

            // The IF NOT EXISTS check makes this safe to repeat: the database CSI_Servicio is
            // created only on the first run.
            sql = @"IF NOT EXISTS(SELECT * FROM sys.databases WHERE name = 'CSI_Servicio')
                    BEGIN
	                    CREATE DATABASE CSI_Servicio
                    END;  ";

            SqlConnection connection = GetConnection();

            bool resul = false;
            try
            {
                resul = await ExecuteQuery(sql, connection,"CreateTables");
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("CreateTables\n" + ex.Message);

            }

            // Awaiting Task.FromResult just returns resul, which is false if ExecuteQuery threw.
            return await Task.FromResult(resul);
        }

        // crear tablas de Servicio
        public async Task<bool> CreateTables()
        {

            // Each table is created only if sysobjects has no user table by that name, so the
            // script can run more than once. BI_NivelDB_CSI gets its single row (Nivel 0) only
            // while it is empty, so repeated runs don't add rows.
            sql = @"
                    IF NOT EXISTS(select * from sysobjects where name = 'BI_Report_CSI' and xtype = 'U') 
                    begin
                        CREATE TABLE BI_Report_CSI
                        (IdReport int not null,
	                    Description varchar(255) not null
                        ) 
                    end;

                    IF NOT EXISTS(select * from sysobjects where name = 'BI_Permission_CSI' and xtype = 'U') 
                    begin
                        CREATE TABLE BI_Permission_CSI 
                        (IdPermission int not null,
	                    Description varchar(255) not null,
	                    Type varchar(10) not null
                        ) 
                    end;

                    IF NOT EXISTS (select * from sysobjects where name='BI_Access_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_Access_CSI
                        (IdAccess int PRIMARY KEY IDENTITY(1,1) NOT NULL,
	                    IdReport int not null,
	                    IdPermission int not null,
	                    IdProfile int not null,
	                    Access bit default 1
                        )
                    end;
                    IF NOT EXISTS (select * from sysobjects where name='BI_NivelDB_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_NivelDB_CSI
                        (Nivel int not null default 0,
	                    UltimaAct datetime not null default getDate()
                        )
                    end;
                    
                    if((select COUNT(*) from BI_NivelDB_CSI) = 0 )
                    begin
	                    insert into BI_NivelDB_CSI values(0,GETDATE())
                    end;
                    ";


            // Aims at CSI_Servicio, so that database must already exist, which
            // CreateDataBaseService makes sure of.
            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };


            SqlConnection connection = GetConnection(sqlConfig);

            bool resul = false;
            try
            {
                resul = await ExecuteQuery(sql, connection,"CreateTables");
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("CreateTables\n" + ex.Message);

            }

            return await Task.FromResult(resul);
        }

        // crear tablas de Empresa
        public async Task<bool> CreateTablesCompany()
        {

            // Creates the company-side tables. BI_Parametros_CSI is seeded with one row (IdMoneda
            // 1, MonedaSistema 1, current time) only while it is empty, and the positional insert
            // depends on the column order given here.
            sql = @"
                    IF NOT EXISTS (select * from sysobjects where name='BI_Parametros_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_Parametros_CSI
                        (IdMoneda int null default 1,
                        MonedaSistema bit null default 1, 
                        UltimaAct datetime not null default getDate()
                        )
                    end;
                    if((select COUNT(*) from BI_Parametros_CSI) = 0 )
                    begin
	                    insert into BI_Parametros_CSI values(1,1,GETDATE())
                    end;

                     IF NOT EXISTS(select * from sysobjects where name = 'BI_AnalisCliente_CSI' and xtype = 'U') 
                     begin
                         CREATE TABLE BI_AnalisCliente_CSI
                         (IdCliente int not null,
	                     CPCliente float not null,
	                     UltimaActualizacion datetime not null,
	                     VentasTotales int not null,
	                     PagoTiempoImport float not null,
	                     PagoTiempDias int not null,
	                     PagoMoratorioImport float not null,
	                     PagoMoratorioDias float not null,
	                     AnalizarDesde date not null
                         ) 
                     end;

                    IF NOT EXISTS (select * from sysobjects where name='BI_Almacenes_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_Almacenes_CSI
                        (IdSQL int PRIMARY KEY IDENTITY(1,1) NOT NULL,
                        IdProfile int not null,
	                    IdWarehouse int not null,
	                    Access bit default 1
                        )
                    end;
                    ";


            // Runs against the parameterless connection, unlike CreateTables and
            // CreateTablesPreference, which target CSI_Servicio.
            SqlConnection connection = GetConnection();

            bool resul = false;
            try
            {
                resul = await ExecuteQuery(sql, connection,"CreateTables");
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("CreateTables\n" + ex.Message);

            }

            return await Task.FromResult(resul);
        }

        // crear tablas de preferencias
        public async Task<bool> CreateTablesPreference()
        {

            // The seed rows are linked: user 0 "General" owns the default values, and
            // BI_PreferenceValue_CSI uses preference ids 1–9, matching the BI_Preference_CSI rows.
            // Each seed runs only while its table is empty, so a table that already has rows is
            // never topped up. The identity column IdSQL takes no value, so each positional insert
            // fills the four remaining columns in order.
            sql = @"IF NOT EXISTS (select * from sysobjects where name='BI_User_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_User_CSI
                        (IdUser int not null,
	                    IdProfile int not null,
	                    UserName varchar(30) not null
                        )
                    end;
                    if((select COUNT(*) from BI_User_CSI) = 0 )
                    begin
                        insert into BI_User_CSI values(0,0,'General')
                    end;


                    IF NOT EXISTS (select * from sysobjects where name='BI_Preference_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_Preference_CSI
                        (IdPreference int not null default 0,
	                    DescriptionPre varchar(30) not null
                        )
                    end;
                    if((select COUNT(*) from BI_Preference_CSI) = 0 )
                    begin
                        insert into BI_Preference_CSI values(1,'Reporte Inicial')
	                    insert into BI_Preference_CSI values(2,'Rango indicadores ventas')
	                    insert into BI_Preference_CSI values(3,'Preferencia productos ventas')
	                    insert into BI_Preference_CSI values(4,'Titulo tamaño letra')
	                    insert into BI_Preference_CSI values(5,'Titulo estilo de letra')
	                    insert into BI_Preference_CSI values(6,'Valor tamaño letra')
	                    insert into BI_Preference_CSI values(7,'Valor estilo de letra')
	                    insert into BI_Preference_CSI values(8,'Rango indicadores cobranza')
                        insert into BI_Preference_CSI values(9,'Porcentaje de uso CPU')
                    end;


                    IF NOT EXISTS (select * from sysobjects where name='BI_PreferenceValue_CSI' and xtype='U')  
                    begin 
                        CREATE TABLE BI_PreferenceValue_CSI
                        (IdSQL int PRIMARY KEY IDENTITY(1,1) NOT NULL,
	                    IdUser int not null,
	                    IdPreference int not null,
	                    IdReport int not null,
	                    ValueP varchar(30) not null
                        )
                    end;
                    if((select COUNT(*) from BI_PreferenceValue_CSI) = 0 )
                    begin
                        insert into BI_PreferenceValue_CSI values(0,1,0,'0')
	                    insert into BI_PreferenceValue_CSI values(0,2,17,'3')
	                    insert into BI_PreferenceValue_CSI values(0,3,0,'0')
	                    insert into BI_PreferenceValue_CSI values(0,4,0,'12')
	                    insert into BI_PreferenceValue_CSI values(0,5,0,'0')
	                    insert into BI_PreferenceValue_CSI values(0,6,0,'12')
	                    insert into BI_PreferenceValue_CSI values(0,7,0,'0')
	                    insert into BI_PreferenceValue_CSI values(0,8,18,'3')
                        insert into BI_PreferenceValue_CSI values(0,9,0,'75')
                    end;";


            // Like CreateTables, this depends on CSI_Servicio already existing.
            SqlConfig sqlConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };


            SqlConnection connection = GetConnection(sqlConfig);

            bool resul = false;
            try
            {
                resul = await ExecuteQuery(sql, connection,"CreateTablesPreference");
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("CreateTablesPreference\n" + ex.Message);

            }

            return await Task.FromResult(resul);
        }

        // escapa comillas simples para usar el valor dentro de un literal SQL
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside one SQL literal: a'b becomes
            // a''b. A null value becomes an empty string, so the query then compares against ''.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
