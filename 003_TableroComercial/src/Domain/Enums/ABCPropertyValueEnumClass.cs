namespace Tablero_Comercial.Domain.Enums
{
    static class ABCPropertyValueEnumClass
    {
        //Nota: Usado Para las ventanas de ListDetail y TurnOver
        public static string NamesSheetByEnum(this ABCPropertyValue value) //Nota: La separacion indica corte en profundidad
        {
            switch (value)
            {
                case ABCPropertyValue.Net:
                    return "Por Ventas";
                case ABCPropertyValue.Units:
                    return "Por Unidades";
                case ABCPropertyValue.Utility:
                    return "Por Utilidad";
                default:
                    return string.Empty;
            }
        }
    }
}
