/*
 * Collects error texts keyed by error code; the dictionary starts empty rather than null, and each
 * code holds at most one message.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Enums;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class PaymentOperationResponseDto : ObjectBase<PaymentOperationResponseDto>
    {
        public Dictionary<ErrorMessageCode, string> ErrorMessages { get; set; } = new Dictionary<ErrorMessageCode, string>();
    }
}
