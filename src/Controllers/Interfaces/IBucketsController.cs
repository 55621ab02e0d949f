namespace Bralavia.Buckets.Application.Controllers.Interfaces
{
    using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;

    /// <summary>
    /// Interface for logic buckets methods.
    /// </summary>
    public interface IBucketsController
    {
        /// <summary>
        /// Buckets Buisness Logic.
        /// </summary>
        IBucketsBusinessLogic BucketsBusinessLogic { get; }
    }
}
