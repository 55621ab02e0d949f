/*
 * Adds nothing to the base, so it exists only as a distinct response type.
 */
namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class WonBucketDictResponseDto : WonBucketDictBaseDto
  {
  }
}
