/*
 * Returns the amounts granted so far: one figure for the day and one for the player.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class GetCurrentAmountGrantedResponseDto : ObjectBase<GetCurrentAmountGrantedResponseDto>
    {
        public decimal AmountGrantedDay { get; set; }

        public decimal AmountGrantedPlayer { get; set; }
    }
}
