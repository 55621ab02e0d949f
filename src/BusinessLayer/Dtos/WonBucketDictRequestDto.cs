/*
 * Adds nothing to the base, so it exists only as a distinct request type.
 */
using Bralavia.Constants.Legacy;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class WonBucketDictRequestDto : WonBucketDictBaseDto
  {
  }
}
