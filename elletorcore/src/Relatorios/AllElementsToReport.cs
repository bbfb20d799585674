/*
 * Gathers everything a report needs into one object: a list of sheet names plus, for each
 * category, a list of ElementInfoToReport entries paired with ElementsInfo item lists. No property
 * has an initializer, so each list stays null until something assigns it.
 */
using System.Collections.Generic;
 
namespace elletor.core.Relatorios
{
    public class AllElementsToReport
    {
        public List<string> AllSheets { get; set; }

        /// <summary>
        /// The AFAQ, ESG and PLUV groups each carry two ElementsInfo lists, TubosItems and
        /// ConexoesItems, next to their ElementInfoToReport list, while the other categories carry
        /// a single items list.
        /// </summary>
        public List<ElementInfoToReport> AFAQ_TubosConexoes { get; set; }
        public List<ElementsInfo> AFAQ_TubosItems { get; set; }
        public List<ElementsInfo> AFAQ_ConexoesItems { get; set; }

        public List<ElementInfoToReport> ESG_TubosConexoes { get; set; }
        public List<ElementsInfo> ESG_TubosItems { get; set; }
        public List<ElementsInfo> ESG_ConexoesItems { get; set; }

        public List<ElementInfoToReport> PLUV_TubosConexoes { get; set; }
        public List<ElementsInfo> PLUV_TubosItems { get; set; }
        public List<ElementsInfo> PLUV_ConexoesItems { get; set; }

        public List<ElementInfoToReport> Reservatorios { get; set; }
        public List<ElementsInfo> ReservatoriosItems { get; set; }

        public List<ElementInfoToReport> AcessoriosValvulas { get; set; }
        public List<ElementsInfo> AcessoriosValvulasItems { get; set; }

        public List<ElementInfoToReport> PecasHidrossanitarias { get; set; }
        public List<ElementsInfo> PecasHidrossanitariasItems { get; set; }

        public List<ElementInfoToReport> Bombas { get; set; }
        public List<ElementsInfo> BombasItems { get; set; }

        public List<ElementInfoToReport> Piscinas { get; set; }
        public List<ElementsInfo> PiscinasItems { get; set; }
    }
}
