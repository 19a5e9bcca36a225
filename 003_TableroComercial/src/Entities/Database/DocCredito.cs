/*
 * Concept filter by kind: zero means all concepts, then 1 and 2 as single bits.
 */
namespace Tablero_Comercial.Entities.Database
{
    public enum DocCredito
    {
        AllConcept = 0x00000000, // 0000 0000 0
        Credito = 0x00000001, // 0000 0001 1
        Contado = 0x00000002 // 0000 0010 2
    }
}
