/*
 * Describes the columns of the by-warehouse inventory sheet as read-only properties, each created
 * once per instance with AliasName taken from nameof, so alias and property name always match. It
 * matches the global layout except that the first two columns name the warehouse instead of the
 * product. Lot and customs columns get preset letters in Coordinates, and the two serie columns
 * get a Visible flag set to true.
 */
namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Columns of the by-warehouse worksheet of the inventory report, one property per column
    /// from A to U: the units and historical-cost groups start at InitialStock (D) and
    /// InitialImport (H); the lot and customs columns are WSInvStoreLoteAux and the serie
    /// columns WSInvStoreSerieAux.
    /// </summary>
    internal class WSProdInvStoreAux
    {
        /// <summary>
        /// Columns A to C identify the warehouse and the unit; they hold only AliasName, with no
        /// letter or flag.
        /// </summary>
        public HeaderPropertyBase StoreCode { get; } = new HeaderPropertyBase { AliasName = nameof(StoreCode) };
        public HeaderPropertyBase StoreName { get; } = new HeaderPropertyBase { AliasName = nameof(StoreName) };
        public HeaderPropertyBase Unit { get; } = new HeaderPropertyBase { AliasName = nameof(Unit) };
        /// <summary>
        /// Columns D to G: starting units, units in, units out and stock.
        /// </summary>
        public HeaderPropertyBase InitialStock { get; } = new HeaderPropertyBase { AliasName = nameof(InitialStock) };
        public HeaderPropertyBase InputUnits { get; } = new HeaderPropertyBase { AliasName = nameof(InputUnits) };
        public HeaderPropertyBase OutputUnits { get; } = new HeaderPropertyBase { AliasName = nameof(OutputUnits) };
        public HeaderPropertyBase Stock { get; } = new HeaderPropertyBase { AliasName = nameof(Stock) };
        /// <summary>
        /// Columns H to K give the same four steps in historical cost.
        /// </summary>
        public HeaderPropertyBase InitialImport { get; } = new HeaderPropertyBase { AliasName = nameof(InitialImport) };
        public HeaderPropertyBase InputImport { get; } = new HeaderPropertyBase { AliasName = nameof(InputImport) };
        public HeaderPropertyBase OutputImport { get; } = new HeaderPropertyBase { AliasName = nameof(OutputImport) };
        public HeaderPropertyBase FinalImport { get; } = new HeaderPropertyBase { AliasName = nameof(FinalImport) };
        /// <summary>
        /// L and M are preset as letters; the serie column N sits between them and Petition with a
        /// flag instead of a letter.
        /// </summary>
        public WSInvStoreLoteAux LotNumber { get; } = new WSInvStoreLoteAux { AliasName = nameof(LotNumber), Coordinates = "L" };
        public WSInvStoreLoteAux ExpirationDate { get; } = new WSInvStoreLoteAux { AliasName = nameof(ExpirationDate), Coordinates = "M" };
        /// <summary>
        /// Column N, visible at start.
        /// </summary>
        public WSInvStoreSerieAux NumberSerie { get; } = new WSInvStoreSerieAux { AliasName = nameof(NumberSerie), Visible = true };
        /// <summary>
        /// From O the letters run to T, so ExchangeRate is the twentieth column.
        /// </summary>
        public WSInvStoreLoteAux Petition { get; } = new WSInvStoreLoteAux { AliasName = nameof(Petition), Coordinates = "O" };
        public WSInvStoreLoteAux PetitionDate { get; } = new WSInvStoreLoteAux { AliasName = nameof(PetitionDate), Coordinates = "P" };
        public WSInvStoreLoteAux CustomsNumber { get; } = new WSInvStoreLoteAux { AliasName = nameof(CustomsNumber), Coordinates = "Q" };
        public WSInvStoreLoteAux Customs { get; } = new WSInvStoreLoteAux { AliasName = nameof(Customs), Coordinates = "R" };
        public WSInvStoreLoteAux KeySat { get; } = new WSInvStoreLoteAux { AliasName = nameof(KeySat), Coordinates = "S" };
        public WSInvStoreLoteAux ExchangeRate { get; } = new WSInvStoreLoteAux { AliasName = nameof(ExchangeRate), Coordinates = "T" };
        /// <summary>
        /// Column U, the other serie column, visible at start like N.
        /// </summary>
        public WSInvStoreSerieAux SerieStatus { get; } = new WSInvStoreSerieAux { AliasName = nameof(SerieStatus), Visible = true };
    }
}
