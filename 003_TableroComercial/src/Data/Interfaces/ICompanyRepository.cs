/*
 * Declares company-level data access: lists of companies, model documents, periods and years, user
 * permission and level checks, and setup calls that create the service database and its tables.
 * The setup methods return success as a bool, while ValidatePermission and GetDecimalCompany
 * return a plain Task with no value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface ICompanyRepository
    {
        Task<List<Company>> GetAllCompanies();
        Task<List<string>> GetUserCompanies();
        Task<List<ModelDocument>> GetModelDocuments();
        Task<List<ModelDocument>> GetModelDocumentsInPair();
        Task<List<PeriodMonth>> GetPeriodMonths();
        Task<List<AnnualExercise>> GetYears();
        Task ValidatePermission(string user);
        Task<int> GetNivelUser(string user);
        Task GetDecimalCompany();
        Task<bool> CreateDataBaseService();
        Task<bool> CreateTables();
        Task<bool> CreateTablesCompany();
        Task<bool> CreateTablesPreference();
    }
}
