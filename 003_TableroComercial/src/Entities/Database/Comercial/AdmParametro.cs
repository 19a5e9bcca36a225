namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Company parameters of admParametros: decimals, tax names and rates, price list names and
    /// whether prices include VAT. Read field by field by the company repository.
    /// </summary>
    class AdmParametro
    {
        public int CDECIMALESUNIDADES { get; set; }
        public int CDECIMALESPRECIOVENTA { get; set; }
        public int CDECIMALESCOSTOS { get; set; }
        public string CNOMBREIMPUESTO1 { get; set; }
        public string CNOMBREIMPUESTO2 { get; set; }
        public double CIMPUESTO1 { get; set; }
        public double CIMPUESTO2 { get; set; }
        public string CNOMBRELISTA1 { get; set; }
        public string CNOMBRELISTA2 { get; set; }
        public string CNOMBRELISTA3 { get; set; }
        public string CNOMBRELISTA4 { get; set; }
        public string CNOMBRELISTA5 { get; set; }
        public string CNOMBRELISTA6 { get; set; }
        public string CNOMBRELISTA7 { get; set; }
        public string CNOMBRELISTA8 { get; set; }
        public string CNOMBRELISTA9 { get; set; }
        public string CNOMBRELISTA10 { get; set; }
        public int CPRECIOSCONIVA { get; set; }
    }
}
