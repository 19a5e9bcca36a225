/*
 * Empty class with only a constructor and no other members.
 */
namespace Tablero_Comercial.Domain.Enums
{
    class DataAbstractionEntityClassEnum
    {
        public DataAbstractionEntityClassEnum()
        {
        }
    }
}
