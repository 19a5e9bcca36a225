/*
 * Defines the rows used for ABC (Pareto) classification. PropsABCOnValue holds one entity's rank
 * number, relative and cumulative shares and a Classification string. ABCEntity extends it with
 * the entity's id, code, name and figures, plus a dictionary of further PropsABCOnValue results
 * keyed by ABCPropertyValue. Cloning an ABCEntity builds a new dictionary with cloned values, so
 * editing a clone's rankings leaves the source untouched.
 */
using System.Linq;
using LiveCharts;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;

namespace Tablero_Comercial.Entities.Domain
{

    //Entidades base para configurar firma pareto, tanto para la consulta sql (By Document, By Detail)
    //como la propia identificacion de Entidad (ABC)


    //*By_Document */
    //Nomenclatura desde la superclase y por propiedades del ABC y el ABCValue

    #region Component filter: By DOCUMENT

    internal class ABCEntity : PropsABCOnValue, System.ICloneable
    {
        public int Id { get; set; }//proviene del dataBase (id Producto
        public string Code { get; set; }
        public string Name { get; set; }
        public double Units { get; set; }
        public double Net { get; set; }
        public double Discount { get; set; }
        /// <summary>
        /// Net after discount, worked out on each read: Net 1000 and Discount 150 give 850.
        /// </summary>
        public double Net_Discount => Net - Discount;
        public double Cost { get; set; }
        public double Utility { get; set; }
        public double Margin { get; set; }


        /// <summary>
        /// Holds one PropsABCOnValue per ABCPropertyValue key. It may be null, and Clone keeps it
        /// null in that case.
        /// </summary>
        public System.Collections.Generic.Dictionary<ABCPropertyValue, PropsABCOnValue> DictionaryPropsABCValue { get; set; }

        /// <summary>
        /// Copies this entity's own values and the inherited ranking values. It then rebuilds the
        /// dictionary with each value cloned, so the copy shares no PropsABCOnValue instance with
        /// the source; null entries stay null.
        /// </summary>
        public override object Clone()
        {
            ABCEntity entityCloned = new ABCEntity
            {

                Id = this.Id,
                Code = this.Code,
                Name=this.Name,
                Units = this.Units,
                Net = this.Net,
                Discount = this.Discount,
                Cost = this.Cost,
                Utility = this.Utility,
                Margin = this.Margin,
                Number = this.Number,
                RelativePartInv = this.RelativePartInv,
                CumulativePartInv = this.CumulativePartInv,
                CumulativePartItem = this.CumulativePartItem,
                Classification = this.Classification

            };

            //ref to new dictionary instance new
            entityCloned.DictionaryPropsABCValue = DictionaryPropsABCValue?.ToDictionary(kvp => kvp.Key,
                                                                                         kvp => kvp.Value?.Clone() as PropsABCOnValue);
            return entityCloned;

        }
    }

    internal class PropsABCOnValue : System.ICloneable
    {
        public int Number { get; set; }
        public double RelativePartInv { get; set; }
        public double CumulativePartInv { get; set; }
        public string Classification { get; set; }

        public double CumulativePartItem { get; set; }//acumulativo de entidad por property

        /// <summary>
        /// The share not yet covered: CumulativePartInv 0.6 and CumulativePartItem 0.1 give 0.3.
        /// The result turns negative once the two add up to more than 1.
        /// </summary>
        public double SearchValueLimitA => 1 - CumulativePartInv - CumulativePartItem;
        /// <summary>
        /// Virtual so that ABCEntity can override it; a call through a PropsABCOnValue reference
        /// that points to an ABCEntity returns the full ABCEntity copy.
        /// </summary>
        public virtual object Clone()
        {
            return new PropsABCOnValue
            {
                Number = Number,
                RelativePartInv = RelativePartInv,
                CumulativePartInv = CumulativePartInv,
                CumulativePartItem = CumulativePartItem,
                Classification = Classification
            };
        }
    }



    #endregion





}
