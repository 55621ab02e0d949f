/*
 * Reports what may be done to a bucket: whether it can be disabled, which of add, subtract and set
 * the GUI and the cashier may each perform, LCD and promobox visibility, and whether the GUI may
 * enable expiration.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketPropertiesResponseDto : ObjectBase<BucketPropertiesResponseDto>
    {
        public bool CanDisable { get; set; }

        public bool GuiCanAdd { get; set; }

        public bool GuiCanSub { get; set; }

        public bool GuiCanSet { get; set; }

        public bool CashierCanAdd { get; set; }

        public bool CashierCanSub { get; set; }

        public bool CashierCanSet { get; set; }

        public bool VisibleLcdEnabled { get; set; }

        public bool VisiblePromoboxEnabled { get; set; }

        public bool GuiExpirationCanEnabled { get; set; }

        /// <summary>
        /// The nested profile settings are null unless the producer assigns them.
        /// </summary>
        public BucketProfileResponseDto BucketProfile { get; set; }
    }
}
