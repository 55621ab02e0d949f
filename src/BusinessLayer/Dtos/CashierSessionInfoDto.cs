/*
 * Describes the cashier session behind an operation: its id and status, user and terminal, venue,
 * authorising user, gaming day and mode values. Payment requests, movement requests and tax
 * parameters all embed it.
 */
using System;
using Bralavia.Buckets.Application.Services;
using Bralavia.Enums;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class CashierSessionInfoDto : ObjectBase<CashierSessionInfoDto>
  {
    public long CashierSessionId { get; set; }
    public bool IsSessionFromApi { get; set; }
    public GU_USER_TYPE UserType { get; set; }
    public int BanckId { get; set; }
    public int VenueId { get; set; }
    public int PermissionsMode { get; set; }
    /// <summary>
    /// This is a DateTime here, but UpdateCustomerBucketRequestDto holds GamingDay as an int, so
    /// copying between them needs a conversion.
    /// </summary>
    public DateTime GamingDay { get; set; }
    public int RelatedDeviceDraw { get; set; }
    public string AuthorizedByUserName { get; set; }
    public int AuthorizedByUserId { get; set; }
    public string UserName { get; set; }
    public string TerminalName { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// This is an int here, while WonBucketDto keeps TerminalId as a long, so copying back from
    /// there needs a cast.
    /// </summary>
    public int TerminalId { get; set; }
    public bool IsMobileBank { get; set; }
    public CASHIER_SESSION_STATUS Status { get; set; }
    public int CashierMode { get; set; }
  }
}
