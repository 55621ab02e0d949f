/*
 * Bundles what crediting a bucket as a promotion needs: account info, the credit and its initial
 * value, bucket, terminal identity and type, gaming day, cashier session and a buckets flag, plus
 * callbacks for user type, note acceptor state, promotion lookup, operation insert and promotion
 * add.
 */
using System.Data;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using PromoDef = Bralavia.Constants.Legacy.Promotions;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class InsertPromotionToAccountRequestDto : ObjectBase<InsertPromotionToAccountRequestDto>
    {
        public AccountInfo AccountInfo { get; set; }
        public decimal BucketCredit { get; set; }
        public decimal BucketCreditInitialValue { get; set; }
        /// <summary>
        /// Parameterless callbacks, so their results are whatever the supplied code returns each
        /// time it is invoked.
        /// </summary>
        public Func<GU_USER_TYPE> GetUserTypePromobox { get; set; }
        public BucketId BucketId { get; set; }
        public Func<bool> IsNoteAcceptorEnabled { get; set; }
        /// <summary>
        /// These transactional callbacks take the caller's IDbTransaction, and the promotion lookup
        /// and add return a ResponseDto wrapper rather than a raw value.
        /// </summary>
        public Func<PromoDef.PROMOTION_TYPE, IDbTransaction, ResponseDto<AccountPromotionDto>> ReadPromotionData { get; set; }
        public Func<InsertOperationRequestDto, IDbTransaction, long> InsertOperation { get; set; }
        public Func<AddPromotionRequestDto, IDbTransaction, ResponseDto<RechargeOutputParametersDto>> AddPromotion { get; set; }
        public int TerminalId { get; set; }
        public string TerminalName { get; set; }
        public TerminalTypes TerminalType { get; set; }
        public int GamingDay { get; set; }
        public CashierSessionInfoDto CashierSession { get; set; }
        public bool ParamBuckets { get; set; }
    }
}
