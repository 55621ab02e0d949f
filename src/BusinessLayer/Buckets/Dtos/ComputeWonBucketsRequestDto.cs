using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// Request to compute the won bucket for an account from coin-in on a PPS terminal.
    /// </summary>
    public class ComputeWonBucketsRequestDto : ObjectBase<ComputeWonBucketsRequestDto>
    {
        ///<summary>
        /// Identificador de la cuenta
        ///</summary>
        public long AccountId { get; set; }

        ///<summary>
        /// Información del terminal de Play de puestos PPS (PvPointsMultiplier y CurrencyCode en caso de Level Ext="S")
        ///</summary>
        public TerminalInfoDto TerminalInfo { get; set; }

        ///<summary>
        /// Importe CoinIn MBF
        ///</summary>
        public decimal CoinIn { get; set; }

        ///<summary>
        /// Identificador de la sesión de Play 
        ///</summary>
        public long PlaySessionId { get; set; }

        ///<summary>
        /// Importe CoinIn MBF pasando la divisa a moneda nacional (no se aplica multiplicador, y no se informa en caso de Level Ext="N")
        ///</summary>
        public decimal CoinInNationalCurrency { get; set; }

        ///<summary>
        /// 1 = Online; 2 = Offline
        ///</summary>
        public int ElpMode { get; set; }
    }
}
