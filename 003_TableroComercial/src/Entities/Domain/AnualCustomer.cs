/*
 * Customer row with overall measures from Amount plus a twelve-entry Amount array exposed through
 * Amounts.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class AnualCustomer : Amount
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Every slot starts null and must be assigned before its fields are read. The setter
        /// accepts any array, of any length or null, without checks.
        /// </summary>
        Amount[] _Amounts =new Amount[12];

        public Amount[] Amounts 
        {
            get 
            {
                return _Amounts;
            }
            set
            {
                _Amounts = value;

            } 
        }
    }
}
