/*
 * Holds one document concept row and maps it either to a checked SelectItem or to a plain search
 * entry. The SelectItem also keeps the id of the document type the concept belongs to.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class AdmConcepto
    {
        public int CIDCONCEPTODOCUMENTO { get; set; }
        public string CCODIGOCONCEPTO { get; set; }
        public string CNOMBRECONCEPTO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public SelectItem ToDomain()
        {
            return new SelectItem()
            {
                Id = CIDCONCEPTODOCUMENTO,
                Code= CCODIGOCONCEPTO,
                Name = CNOMBRECONCEPTO,
                IdModelDocument = CIDDOCUMENTODE,
                IsChecked = true
            };
        }

        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDCONCEPTODOCUMENTO,
                Code = CCODIGOCONCEPTO,
                Name = CNOMBRECONCEPTO
            };
        }
    }
}
