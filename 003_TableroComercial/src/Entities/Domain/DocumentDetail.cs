/*
 * Bundles one DocumentComercial with its movements, addresses and digital folio. It also holds
 * lists of related documents: origin, destination, payment, copy-of and copy-to. No property has
 * an initializer, so each list and object is null until assigned and needs a null check before
 * use.
 */
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain
{
   internal class DocumentDetail
    {
        public DocumentComercial DocumentData { get; set; }
        public List<Movement> Movements { get; set; }
        public List<DocumentComercial> DocumentOrigin { get; set; }
        public List<DocumentComercial> DocumentDestination { get; set; }
        public List<Address> AddressDocument { get; set; }
        public DigitalFolio DigitalFolio { get; set; }
        public List<DocumentComercial> PaymentDocument{ get; set; }

        public List<DocumentComercial> CopyOf { get; set; }

        public List<DocumentComercial> CopyTo { get; set; }
    }
}
