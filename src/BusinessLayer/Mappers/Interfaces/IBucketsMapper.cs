namespace Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces
{
    using System.Collections.Generic;
    using Buckets.Dtos;
    using Bralavia.Buckets.Application.BusinessLayer.Dtos;
    using Bralavia.Buckets.Application.DataAccessLayer.Model;

    /// <summary>
    /// Buckets mapper interface.
    /// </summary>
    public interface IBucketsMapper
    {
        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        WonBucketDictResponseDto Map(WonBucketDictBaseDto items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketItemDto> Map(WonBucketDictRequestDto items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketItemDto> Map(WonBucketDictResponseDto items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<CreateMovementsItemDto> Map(IList<BucketItemDto> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        CalculateAccountBucketsRequestDto Map(ComputeWonBucketsRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketDataResponseDto> Map(IList<BucketDataResponse> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetCurrentAmountGrantedRequest Map(GetCurrentAmountGrantedRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetCurrentAmountGrantedResponseDto Map(GetCurrentAmountGrantedResponse item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BucketProfileResponseDto Map(BucketInfoResponseDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BucketPropertiesResponseDto Map(BucketProfileResponseDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BucketInfoResponseDto Map(BucketInfoResponse item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<CustomerBucketsToExpireRequestDto> Map(IList<BucketsToExpireResponseDto> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketsToExpireResponseDto> Map(IList<BucketsToExpireManualResponse> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketProfileResponseDto> Map(IList<BucketProfileResponse> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BucketProfileResponseDto Map(BucketProfileResponse item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<BucketProfileRequest> Map(IList<BucketProfileRequestDto> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetCalculatedMultiplierRequestDto Map(BucketDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetCurrentAmountGrantedRequestDto Map(IsBucketLimitExceededRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        UpdateBucketByProfileRequest Map(UpdateBucketByProfileRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetBucketMultiplierRequest Map(GetBucketMultiplierRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BatchUpdateBucketsRequest Map(BatchUpdateBucketsRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map.</param>
        /// <returns>Data mapped.</returns>
        IList<BucketsByAccountDto> Map(IList<BucketsByAccount> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        GetBucketsIdRequest Map(GetBucketsIdRequestDto item);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="items">Data to map</param>
        /// <returns>Data mapped.</returns>
        IList<GetBucketsByUserResponseDto> Map(IList<GetBucketsByUserResponse> items);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="bucketsUpdateResponse">Data to map</param>
        /// <returns>Data mapped.</returns>
        BucketsUpdateResponseDto Map(BucketsUpdateResponse bucketsUpdateResponse);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="filter">Data to map</param>
        /// <returns>Data mapped.</returns>
        UpdateCustomerBucketRequest Map(UpdateCustomerBucketRequestDto filter);

        /// <summary>
        /// Map data to one usage.
        /// </summary>
        /// <param name="item">Data to map</param>
        /// <returns>Data mapped.</returns>
        BatchUpdateBucketsResponseDto Map(BatchUpdateBucketsResponse item);
    }
}
