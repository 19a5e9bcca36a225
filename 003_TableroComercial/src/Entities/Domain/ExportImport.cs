/*
 * Holds the settings of one export choice: report mode, ByWay grouping, description, short name,
 * orientation and flags for which options are shown or included. It also provides a lookup that
 * turns an OrientationGraph value into display text.
 */
using System.Collections.Generic;
using Tablero_Comercial.Domain;
using ViewModelsBase = Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.Entities.Domain
{
    public class OrientationGraphAux
    {

        public static string ToFriendlyString(OrientationGraph enumValue)
        {
            // Indexes the map directly, so any value without an entry throws KeyNotFoundException;
            // only Horizontal and Vertical have entries.
            return EnumToStringMap[enumValue];
        }

        public static readonly Dictionary<OrientationGraph, string> EnumToStringMap = new Dictionary<OrientationGraph, string>()
         {
             { OrientationGraph.Horizontal,"Horizontal"},
             { OrientationGraph.Vertical,"Vertical"},
         };
    }

    class Export:System.ICloneable
    {

        public int Id { get; set; }
        public bool IsVisibilityComboBoxOrientation { get;set; }
        public OrientationGraph OrientationGraph { get; set; }
        public ViewModelsBase.ModeReportGeneration ModeReport {get;set;}
        public ViewModelsBase.ByWay ModeByWay { get; set; }
        public string Description { get; set; }
        public string NameReportShort { get; set; }
        public bool IsVisibilityCheckboxClassifiers {get;set;}
        public bool IsItIncludeclassifiers { get; set; }


        /// <summary>
        /// The copy carries Id, ModeReport, Description and IsItIncludeclassifiers; the other
        /// properties start at their defaults.
        /// </summary>
        public object Clone()
        {
            return new Export
            {
                Id=Id,
                ModeReport=ModeReport,
                Description=Description,
                IsItIncludeclassifiers=IsItIncludeclassifiers
            };
        }
    }
}
