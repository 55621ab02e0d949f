/*
 * Describes one account movement to create: the cashier session and operation it belongs to, the
 * account, the bucket, the movement type, a sub-amount and an initial balance.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class CreateMovementDto : ObjectBase<CreateMovementDto>
  {
    //
    // PROPERTIES
    //
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public OperationCode OperationCode { get; set; }
    public long AccountId { get; set; }
    public decimal SubAmount { get; set; }
    public decimal InitialBalance { get; set; }
    public BucketId BucketId { get; set; }
    public MovementType AccountMovementType { get; set; }
    /// <summary>
    /// Defaults to 0 until assigned, so set it after the operation row exists.
    /// </summary>
    public long OperationId { get; set; }
  }
}
