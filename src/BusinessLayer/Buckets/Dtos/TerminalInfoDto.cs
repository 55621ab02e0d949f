using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// Terminal data used when computing buckets: identifier, points multiplier and currency.
    /// </summary>
    public class TerminalInfoDto : ObjectBase<TerminalInfoDto>
    {
        ///<summary>
        /// Identificador del terminal
        ///</summary>
        public int TerminalId { get; set; }

        ///<summary>
        /// Multiplicador
        ///</summary>
        public decimal PvPointsMultiplier { get; set; }

        ///<summary>
        /// Divisa 
        ///</summary>
        public string CurrencyCode { get; set; }
    }
}
