/*
 * Wraps one integer in a property over a private backing field, with no other logic.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class ClassifierValues
    {
        private int myVar;

        public int MyProperty
        {
            get { return myVar; }
            set { myVar = value; }
        }
    }
}
