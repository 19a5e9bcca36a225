/*
 * Reads address rows from admDomicilios and maps each one to an Address domain object, either for
 * a batch of document ids joined to admdocumentos or for a single catalogue id. Both methods write
 * their SQL into the inherited sql member and run it through GetList on a connection from
 * RepositoryBase. They return the finished list as an already completed task, so the work runs
 * synchronously on the calling thread. If the query throws or returns a null list, they pass the
 * SQL and the message to json.GuardarError and return an empty list.
 */
namespace Tablero_Comercial.Data.Repositories
{
    using Core;
    using Entities.Database;
    using Entities.Domain;
    using Entities.Domain.Filter;
    using Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;


    internal class AddressRepository : RepositoryBase, IAddressRepository
    {
        public Task<List<Address>> GetAddress(List<int> IdAddress)
        {
            List<Address> address = new List<Address>();
            // Returning here, before any query is built, avoids an empty "in ()" clause, which SQL
            // Server rejects. A null list throws at Count, outside the try.
            if (IdAddress.Count == 0)
            {
                return Task.FromResult(address);
            }
            // The ints are joined with commas for the in clause, e.g. [5, 9] gives "5,9".
            var w = string.Join(",", IdAddress);
            sql = $@"select do.CIDDIRECCION, do.CIDCATALOGO, do.CTIPOCATALOGO, do.CTIPODIRECCION, 
                CMUNICIPIO, CESTADO, d.CFECHAENTREGARECEPCION
                from admDomicilios do
                inner join admdocumentos d on do.CIDCATALOGO = d.CIDDOCUMENTO
                where CTIPOCATALOGO = 3 and CTIPODIRECCION = 1
                and do.CIDCATALOGO in ({w})";

            var connection = GetConnection();
            try
            {
                List<AdmDomicilio> items = GetList<AdmDomicilio>(sql, connection);
                if(items != null)
                {
                    // The list is replaced only on success, so a failed or null query leaves the
                    // empty list to be returned.
                    address = items.ConvertAll(x => x.ToDomain());
                }
                
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAdrresses\n{ex.Message}");
            }

            
            return Task.FromResult(address);
        }

        public Task<List<Address>> GetAddressDoc(int id)
        {
            List<Address> address = new List<Address>();
            // There is no CTIPODIRECCION filter here, so one catalogue id can return several
            // address rows, and each is mapped.
            sql = $@"select CIDDIRECCION, CIDCATALOGO, CTIPOCATALOGO, CTIPODIRECCION, CNOMBRECALLE, CNUMEROEXTERIOR, 
                    CNUMEROINTERIOR, CCOLONIA, CCODIGOPOSTAL, CTELEFONO1, CTELEFONO2, CTELEFONO3,CTELEFONO4, CEMAIL, 
                    CDIRECCIONWEB, CPAIS, CESTADO, CCIUDAD, CTEXTOEXTRA, CMUNICIPIO, CSUCURSAL
                    from admDomicilios 
                    where CTIPOCATALOGO = 3 and CIDCATALOGO = ({id})";
            
            var connection = GetConnection();
            try
            {
                List<AdmDomicilio> items = GetList<AdmDomicilio>(sql, connection);
                if (items != null)
                {
                    address = items.ConvertAll(x => x.ToDomain());
                }

            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAdrresses\n{ex.Message}");
            }


            return Task.FromResult(address);
        }
    }
}
