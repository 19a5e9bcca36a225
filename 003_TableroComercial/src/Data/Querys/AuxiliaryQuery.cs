/*
 * Builds SQL text fragments for filtering queries. Three methods turn an array of
 * classification-value lists into " and alias.COLUMNn in (ids)" clauses for products, customers
 * and suppliers. A fourth returns a subquery of the warehouse ids allowed for a profile. Array
 * index i maps to column suffix i+1, so slot 0 filters classification 1. Callers append the
 * returned strings to their own WHERE or IN clauses.
 */
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Querys
{
    class AuxiliaryQuery
    {
        public static string GenerateClassification(List<ClassificationValue>[] classificationValues, string alias = "p")
        {
            // Starts empty, so a null array or an array of empty lists returns "" and leaves the
            // caller's query unchanged.
            var where = string.Empty;
            if (classificationValues != null)
            {
                for (int i = 0; i < classificationValues.Length; i++)
                {
                    // Null or empty slots are skipped. For example, ids 3,5 at index 0 and id 7 at
                    // index 2 give " and p.CIDVALORCLASIFICACION1 in (3,5) and
                    // p.CIDVALORCLASIFICACION3 in (7)".
                    if (classificationValues[i] != null && classificationValues[i].Count > 0)
                    {
                        where += $" and {alias}.CIDVALORCLASIFICACION{i+1} in ({string.Join(",",classificationValues[i].Select(x => x.Id).ToList())})";
                    }
                }
            }
            return where;
        }

        /// <summary>
        /// Uses the same loop as GenerateClassification against the customer classification
        /// columns, but alias has no default here.
        /// </summary>
        public static string GenerateClassificationCustomer(List<ClassificationValue>[] classificationValues, string alias)
        {
            var where = string.Empty;
            if (classificationValues != null)
            {
                for (int i = 0; i < classificationValues.Length; i++)
                {
                    if (classificationValues[i] != null && classificationValues[i].Count > 0)
                    {
                        where += $" and {alias}.CIDVALORCLASIFCLIENTE{i + 1} in ({string.Join(",", classificationValues[i].Select(x => x.Id).ToList())})";
                    }
                }
            }
            return where;
        }

        public static string GenerateClassificationSupplier(List<ClassificationValue>[] classificationValues, string alias)
        {
            var where = string.Empty;
            if (classificationValues != null)
            {
                for (int i = 0; i < classificationValues.Length; i++)
                {
                    if (classificationValues[i] != null && classificationValues[i].Count > 0)
                    {
                        where += $" and {alias}.CIDVALORCLASIFPROVEEDOR{i + 1} in ({string.Join(",", classificationValues[i].Select(x => x.Id).ToList())})";
                    }
                }
            }
            return where;
        }

        /// <summary>
        /// Returns the profile's warehouses marked Access = 1. If the profile has no rows in
        /// BI_Almacenes_CSI at all, the second branch lists every warehouse except id 0. A profile
        /// whose rows all have Access = 0 gets no warehouses.
        /// </summary>
        public static string GeneratePermissionsWarehouse(int nivel)
        {
            return $@"SELECT IdWarehouse FROM BI_Almacenes_CSI WHERE IdProfile = {nivel} and Access = 1
                            UNION ALL
                            SELECT CIDALMACEN FROM admAlmacenes WHERE 
                                (SELECT COUNT(*) FROM BI_Almacenes_CSI WHERE IdProfile = {nivel}) = 0 
                                AND CIDALMACEN <> 0";
        }
    }
}
