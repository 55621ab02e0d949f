namespace Bralavia.Buckets.Application.Services.Interfaces
{
    using Bralavia.Buckets.Application.BusinessLayer.Dtos;

    /// <summary>
    /// Manage responses.
    /// </summary>
    public interface IResponseManager
    {
        /// <summary>
        /// Verify if succeeded.
        /// Setting default error message.
        /// </summary>
        /// <typeparam name="T">Result object type.</typeparam>
        /// <param name="result">Result object.</param>
        /// <returns>Encapsulated object.</returns>
        ResponseDto<T> ResultOK<T>(T result);

        /// <summary>
        /// Response object.
        /// </summary>
        /// <typeparam name="T">Result object type.</typeparam>
        /// <param name="message">Message to set.</param>
        /// <returns>Empty object and status with message.</returns>
        ResponseDto<T> ResultKO<T>(string message);
    }
}
