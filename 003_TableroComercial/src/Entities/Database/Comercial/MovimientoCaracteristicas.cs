using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Child movement of a line with the values of its product characteristics; a missing value
    /// arrives as id 0 and an empty mnemonic.
    /// </summary>
    class MovimientoCaracteristicas
    {
        public int CIDMOVIMIENTO { get; set; }
        /// <summary>
        /// Movement id of the owning line, passed on as IdMovementOwner.
        /// </summary>
        public int CIDMOVTOOWNER { get; set; }
        public double CUNIDADES { get; set; }
        public int CIDVALORCARACTERISTICA1 { get; set; }
        public int CIDVALORCARACTERISTICA2 { get; set; }
        public int CIDVALORCARACTERISTICA3 { get; set; }
        public string Caracteristica1 { get; set; }
        public string Caracteristica2 { get; set; }
        public string Caracteristica3 { get; set; }

        public MovementCharacteristic ToDomain()
        {
            return new MovementCharacteristic()
            {
                IdMovement = CIDMOVIMIENTO,
                IdMovementOwner = CIDMOVTOOWNER,
                Units = CUNIDADES,
                IdCharacteristicValue1 = CIDVALORCARACTERISTICA1,
                IdCharacteristicValue2 = CIDVALORCARACTERISTICA2,
                IdCharacteristicValue3 = CIDVALORCARACTERISTICA3,
                Characteristic1 = Caracteristica1,
                Characteristic2 = Caracteristica2,
                Characteristic3 = Caracteristica3
            };
        }
    }
}
