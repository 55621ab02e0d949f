/*
 * Bundles the inputs of a promotion request into one transfer object, pairing recharge parameters
 * and identifiers with Currency amounts, a plain decimal credit and terminal details.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
    public class AddPromotionRequestDto : ObjectBase<AddPromotionRequestDto>
    {
        public RechargeInputParametersDto InputParameters { get; set; }

        public long OperationId { get; set; }

        public long PromotionId { get; set; }

        public Currency PromotionReward { get; set; }

        public Currency SpentUsed { get; set; }

        /// <summary>
        /// Held as a plain decimal, unlike the Currency-typed reward and spent amounts above.
        /// </summary>
        public decimal BucketCredit { get; set; }

        public int TerminalId { get; set; }

        public string TerminalName { get; set; }

    }
}
