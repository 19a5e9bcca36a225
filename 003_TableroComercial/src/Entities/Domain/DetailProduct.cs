/*
 * Row for one product line with the Amount measures. Document fields name the customer and agent
 * by code and name, and movement fields name the product and hold a hidden unit count. TypeProduct
 * sits in a separate region from the other fields.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class DetailProduct : Amount
    {
        #region Document

        public int Id { get; set; }
        public int Number { get; set; }
        public string CodeCustumer { get; set; }
        public string NameCustumer { get; set; }
        public string CodeAgent { get; set; }
        public string NameAgent { get; set; }

        #endregion

        #region Movement

        public string CodeProduct { get; set; }
        public string NameProduct { get; set; }

        public double UnitsHidden { get; set; }


        #endregion

        #region 'To prevent filtering over fields that mustn't be filtered'

        public int TypeProduct { get; set; }
        #endregion
    }
}
