namespace Tablero_Comercial.Data.Repositories
{
    using Core;
    using Entities.Domain;
    using Entities.Domain.Filter;
    using Interfaces;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Linq;
    using System;
    using System.Globalization;
    using Entities.Database.BI;

    internal class AnalisisRepository : RepositoryBase, IAnalisRepository
    {
        public async Task<List<DocumentMovent>> GetAnalysisMaxMin(FilterAnalisisMaxMin filter, CancellationToken cancellationToken)
        {
            List<DocumentMovent> analisis = new List<DocumentMovent>();
            var cat = "";
            // The classification condition is appended only when one is given. It is generated for
            // the product alias p used in the query.
            if(filter.ClassificationProduct != null)
            {
                cat = Querys.AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");
            }
            // Doubling quotes keeps the codes inside their SQL literals. A null code interpolates
            // as empty text, so a null initial code sets no lower bound, while a null final code
            // keeps only empty codes.
            var initialCode = filter.InitialCode?.Replace("'", "''");
            var finalCode = filter.FinalCode?.Replace("'", "''");
            // Only numeric warehouse ids survive, e.g. "1, 2,a" becomes "1,2".
            var warehouses = ToIdList(filter.IdWarehouse);
            // Each left join can repeat a movement row once per match, e.g. a movement copied into
            // two later movements appears twice with different UnidadesDestino. The code bounds
            // are string comparisons, so "10" sorts before "9".
            sql = $@"select p.CIDPRODUCTO, m.CIDALMACEN, m.CUNIDADES, m.CUNIDADESPENDIENTES, 
                    ISNULL(md.CIDDOCUMENTODE,0) DocDestinoMov, ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, 
                    ISNULL(md.CUNIDADES,0) UnidadesDestino, ISNULL(mg.CIDDOCUMENTODE,0) MovFacG, 
                    ISNULL(df.CSISTORIG,0) CSISTORIG, d.CFECHA, d.CIDDOCUMENTO, d.CIDDOCUMENTODE, d.CDEVUELTO
                    from admDocumentos d
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4 
                        and dd.CSISTORIG = 205
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    left join admDocumentos df on mg.CIDDOCUMENTO = df.CIDDOCUMENTO and df.CSISTORIG = 101
                    where d.CIDDOCUMENTODE in (3,4,5,6) 
                    and d.CFECHA >= CONVERT(datetime, '{filter.InitialDate:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(datetime, '{filter.FinalDate:dd/MM/yyyy}',103)
                    and p.CCODIGOPRODUCTO >= '{initialCode}' and p.CCODIGOPRODUCTO <= '{finalCode}'
                    and m.CIDALMACEN in ({warehouses})
                    and d.CCANCELADO = 0 {cat}
                    order by p.CIDPRODUCTO, m.CIDALMACEN, d.CFECHA";

            var connection = GetConnection();
            try
            {
                List<AnalisisMaxMin> items = await GetList<AnalisisMaxMin>(sql, connection, cancellationToken);
                if (items != null)
                {
                    analisis = items.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAnalisisMaxMin\n{ex.Message}");
            }
            return await Task.FromResult(analisis);
        }

        /// <summary>
        /// Splits on commas, trims, keeps entries that parse as long and rejoins them invariantly.
        /// Null input gives an empty string, and with it an empty warehouse list.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", (ids ?? string.Empty).Split(',')
                .Select(s => long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
                    ? n.ToString(CultureInfo.InvariantCulture) : null)
                .Where(s => s != null));
        }
    }
}
