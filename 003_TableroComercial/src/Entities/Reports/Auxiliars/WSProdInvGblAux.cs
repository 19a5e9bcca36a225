/*
 * Describes the columns of the global inventory sheet as read-only properties, each built once per
 * instance with AliasName set by nameof, so a renamed property renames its alias with it. The lot
 * and customs columns carry a fixed column letter in Coordinates. The two serie columns carry a
 * Visible flag that starts true.
 */
namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Columns of the global worksheet of the inventory report, one property per column
    /// from A to U: the units and historical-cost groups start at InitialStock (D) and
    /// InitialImport (H); the lot and customs columns are WSInvGblLoteAux and the serie
    /// columns WSInvGblSerieAux.
    /// </summary>
    internal class WSProdInvGblAux
    {
        /// <summary>
        /// Columns A to C identify the product; they are plain HeaderPropertyBase items with only
        /// AliasName, no letter and no visibility flag.
        /// </summary>
        public HeaderPropertyBase ProductCode { get; } = new HeaderPropertyBase { AliasName = nameof(ProductCode) };
        public HeaderPropertyBase ProductName { get; } = new HeaderPropertyBase { AliasName = nameof(ProductName) };
        public HeaderPropertyBase Unit { get; } = new HeaderPropertyBase { AliasName = nameof(Unit) };
        /// <summary>
        /// Columns D to G: units at the start, units in, units out and final stock.
        /// </summary>
        public HeaderPropertyBase InitialStock { get; } = new HeaderPropertyBase { AliasName = nameof(InitialStock) };
        public HeaderPropertyBase InputUnits { get; } = new HeaderPropertyBase { AliasName = nameof(InputUnits) };
        public HeaderPropertyBase OutputUnits { get; } = new HeaderPropertyBase { AliasName = nameof(OutputUnits) };
        public HeaderPropertyBase Stock { get; } = new HeaderPropertyBase { AliasName = nameof(Stock) };
        /// <summary>
        /// Columns H to K repeat the same four steps in historical cost, from InitialImport to
        /// FinalImport.
        /// </summary>
        public HeaderPropertyBase InitialImport { get; } = new HeaderPropertyBase { AliasName = nameof(InitialImport) };
        public HeaderPropertyBase InputImport { get; } = new HeaderPropertyBase { AliasName = nameof(InputImport) };
        public HeaderPropertyBase OutputImport { get; } = new HeaderPropertyBase { AliasName = nameof(OutputImport) };
        public HeaderPropertyBase FinalImport { get; } = new HeaderPropertyBase { AliasName = nameof(FinalImport) };
        /// <summary>
        /// Coordinates L and M are preset; column N between them and Petition is a serie column
        /// with Visible instead of a letter.
        /// </summary>
        public WSInvGblLoteAux LotNumber { get; } = new WSInvGblLoteAux { AliasName = nameof(LotNumber), Coordinates = "L" };
        public WSInvGblLoteAux ExpirationDate { get; } = new WSInvGblLoteAux { AliasName = nameof(ExpirationDate), Coordinates = "M" };
        /// <summary>
        /// Column N, which starts visible.
        /// </summary>
        public WSInvGblSerieAux NumberSerie { get; } = new WSInvGblSerieAux { AliasName = nameof(NumberSerie), Visible = true };
        /// <summary>
        /// Letters go on from O to T, so ExchangeRate at T is the twentieth column.
        /// </summary>
        public WSInvGblLoteAux Petition { get; } = new WSInvGblLoteAux { AliasName = nameof(Petition), Coordinates = "O" };
        public WSInvGblLoteAux PetitionDate { get; } = new WSInvGblLoteAux { AliasName = nameof(PetitionDate), Coordinates = "P" };
        public WSInvGblLoteAux CustomsNumber { get; } = new WSInvGblLoteAux { AliasName = nameof(CustomsNumber), Coordinates = "Q" };
        public WSInvGblLoteAux Customs { get; } = new WSInvGblLoteAux { AliasName = nameof(Customs), Coordinates = "R" };
        public WSInvGblLoteAux KeySat { get; } = new WSInvGblLoteAux { AliasName = nameof(KeySat), Coordinates = "S" };
        public WSInvGblLoteAux ExchangeRate { get; } = new WSInvGblLoteAux { AliasName = nameof(ExchangeRate), Coordinates = "T" };
        /// <summary>
        /// Column U, the second serie column, which also starts visible.
        /// </summary>
        public WSInvGblSerieAux SerieStatus { get; } = new WSInvGblSerieAux { AliasName = nameof(SerieStatus), Visible = true };
    }
}
