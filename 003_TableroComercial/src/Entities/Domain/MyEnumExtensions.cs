/*
 * Maps five TypoProduc values to comma-separated lists of product type numbers, such as
 * ProductPackages to "1,2".
 */
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain
{
    public static class MyEnumExtensions
    {
        private static readonly Dictionary<TypoProduc, string> EnumToStringMap = new Dictionary<TypoProduc, string>
        {
            { TypoProduc.AllProduc, "1,2,3" },
            { TypoProduc.Product, "1" },
            { TypoProduc.Packages, "2" },
            { TypoProduc.ProductPackages, "1,2" },
            { TypoProduc.Service, "3" }
        };

        /// <summary>
        /// A value that is not in the map throws KeyNotFoundException.
        /// </summary>
        public static string ToFriendlyString(this TypoProduc enumValue)
        {
            return EnumToStringMap[enumValue];
        }
    }
 }
