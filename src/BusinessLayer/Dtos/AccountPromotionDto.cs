/*
 * Holds the identifier of an account promotion as a transfer object.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
    public class AccountPromotionDto : ObjectBase<AccountPromotionDto>
    {
        public long Id { get; set; }
    }
}
