using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Services.Interfaces;

namespace Bralavia.Buckets.Application.Services;

/// <summary>
/// Service for response of requests
/// </summary>
public class ResponseManager : IResponseManager
{
    /// <summary>
    /// Result for positive response
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="result"></param>
    /// <returns></returns>
    public ResponseDto<T> ResultOK<T>(T result)
    {
        // Message is empty rather than null so callers can read it without a null check on
        // success.
        var response = new ResponseDto<T>
        {
            DataOut = result,
            Message = string.Empty,
            Success = true
        };

        return response;
    }

    /// <summary>
    /// Result for negative response
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="message"></param>
    /// <returns></returns>
    public ResponseDto<T> ResultKO<T>(string message)
    {
        // DataOut is default(T), which is null for reference types and zero or false for value
        // types, so callers must check Success first.
        var response = new ResponseDto<T>
        {
            DataOut = default(T),
            Message = message,
            Success = false
        };

        return response;
    }
}
