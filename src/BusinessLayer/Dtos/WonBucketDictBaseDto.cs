/*
 * Maps bucket ids to won-bucket entries and serialises itself through the base ToJson.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class WonBucketDictBaseDto: ObjectBase<WonBucketDictBaseDto>
  {
    //Properties
    public Dictionary<BucketId, WonBucketDto> Dict { get; set; }

    /// <summary>
    /// The new modifier hides the inherited member of the same signature. A call through a
    /// base-typed reference still reaches the base version.
    /// </summary>
    public new string ToJson()
    {
      return base.ToJson(this);
    }
  }
}
