/*
 * Plain data holders for companies, combo-box items, chart points, movement characteristics and
 * layers, pending-balance documents and permissions. Only ItemSimpleDataGraph and
 * PendingBalanceDocument have behaviour. ItemSimpleDataGraph copies itself. PendingBalanceDocument
 * works out the amount settled before the current payment and can rescale its totals into system
 * currency by comparing IdCurrency with RuntimeEnvironment.IdCurrencySystem.
 */
using System;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;

namespace Tablero_Comercial.Entities.Domain
{
    class Company
    {
        public int Id { get; set; } 
        public string Name { get; set; }
        public string Route { get; set; }
        public string DataBase { get; set; }
    }

    class ItemSimpleComboBox
    {
        public int ID { get; set; }
        public string Description { get; set; }
    }

    class ItemSimpleDataGraph:System.ICloneable
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// Member-wise copy; Code and Name are shared string references, which cannot be changed in
        /// place.
        /// </summary>
        public object Clone()
        {
            return new ItemSimpleDataGraph
            {
                Id = Id,
                Code = Code,
                Name = Name,
                Value = Value
            };
        }
    }

    class MovementCharacteristic
    {
        public int IdMovement { get; set; }
        public int IdMovementOwner { get; set; }
        public double Units { get; set; }
        public int IdCharacteristicValue1 { get; set; }
        public int IdCharacteristicValue2 { get; set; }
        public int IdCharacteristicValue3 { get; set; }
        public string Characteristic1 { get; set; }
        public string Characteristic2 { get; set; }
        public string Characteristic3 { get; set; }

    }

    class MovementLayer
    {
        public int IdMovement { get; set; }
        public string LotNumber { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string NumberSerie { get; set; }
        public string Petition { get; set; }
        public DateTime PetitionDate { get; set; }
        public int CustomsNumber { get; set; }
        public string Customs { get; set; }
        public string KeySat { get; set; }
        public double ExchangeRate { get; set; }



    }

    class PendingBalanceDocument
    {
        public int Type { get; set; }
        public int Number { get; set; }
        public int IdDocument { get; set; }
        public string Serie { get; set; }

        public int IdCustomer { get; set; }
        public string CodeCustomer { get; set; }
        public string NameCustomer { get; set; }

        public int IdAgent { get; set; }
        public string CodeAgent { get; set; }
        public string NameAgent { get; set; }

        public double Invoice { get; set; }

        public DateTime Date { get; set; }

        public DateTime ExpirationDate { get; set; }

        public double TOTAL { get; set; }

        public double Outstanding { get; set; }

        public double Payment { get; set; }

        /// <summary>
        /// The amount settled before this payment, worked out on each read: TOTAL 1000, Outstanding
        /// 300 and Payment 200 give 500. Because it reads TOTAL and Outstanding live, it reflects
        /// any currency scaling applied to them.
        /// </summary>
        public double PaymentBeforeCalculate => TOTAL - Outstanding - Payment;
        public int IdCurrency { get; set; }
        public double ExchangeRate { get; set; }

        public int Days { get; set; }

        /// <summary>
        /// When IdCurrency is not the system currency, multiplies TOTAL and Outstanding by
        /// ExchangeRate in place, so TOTAL 500 at a rate of 17.5 becomes 8750. Zero and NaN values
        /// are left as they are, and a second call applies the rate again.
        /// </summary>
        internal void ModifyImportsIfRequireAlterCurrency()
        {
            if (RuntimeEnvironment.IdCurrencySystem != IdCurrency)
            {
                //if current is different currency to system total multiply

                if (!double.IsNaN(TOTAL) && TOTAL != 0)
                    TOTAL *= ExchangeRate;

                // Payment is not part of this scaling, so after a conversion it keeps its original
                // value.
                if (!double.IsNaN(Outstanding) && Outstanding != 0)
                    Outstanding *= ExchangeRate;

            }

        }
    }

    class Permission
    {
        public enum TypePermission
        {
            Access,
            Report,
            Reportes,
            Preferencias
        }

        public int IdProceso { get; set; }
        public string Description { get; set; }
        public bool Acceso { get; set; }
        public TypePermission Type { get; set; }
    }

    class PermissionRegistration
    {
        public int IdReport { get; set; }
        public string DescriptionReport { get; set; }
        public int IdPermission { get; set; }
        public string DescriptionPermission { get; set; }
        public int IdProfile { get; set; }
        public bool Access { get; set; }
        /// <summary>
        /// Free text here, whereas Permission.Type is the TypePermission enum.
        /// </summary>
        public string Type { get; set; }
    }
}
