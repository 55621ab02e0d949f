/*
 * Wraps the card's current points as a Points value for the points payment requests.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class CardDataDto : ObjectBase<CardDataDto>
  {
    public Points CurrentPoints { get; set; }
  }
}
