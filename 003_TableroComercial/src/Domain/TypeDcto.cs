namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Kind of row of the kardex query (its Tipo column). OnlyObservation is its catch-all Tipo
    /// 14: documents listed without taking part in the balance.
    /// </summary>
    enum TypeDcto
    {
        OnlyObservation = 14
    }
}
