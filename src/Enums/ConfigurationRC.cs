/*
 * Defines result codes for configuration operations. Each member has an explicit integer from 0 to
 * 15, so reordering the members does not change the numbers they convert to.
 */
namespace Bralavia.Buckets.Application.Enums
{
    /// <remarks>Migrated from WSI.Common.CommonDefinitions.ConfigurationRC</remarks>
    public enum ConfigurationRC
    {
        /// <summary>
        /// Zero is the default value of any enum, so an uninitialized ConfigurationRC reads as
        /// CONFIGURATION_OK.
        /// </summary>
        CONFIGURATION_OK = 0,
        CONFIGURATION_ERROR = 1,
        CONFIGURATION_ERROR_CONTROL_BLOCK = 2,
        CONFIGURATION_DB_NOT_CONNECT = 3,
        CONFIGURATION_ERROR_DB = 4,
        CONFIGURATION_ERROR_NOT_FOUND = 5,
        CONFIGURATION_ERROR_REGISTRY = 6,
        CONFIGURATION_ERROR_CONTEXT = 7,
        CONFIGURATION_ERROR_DUPLICATE_KEY = 8,
        CONFIGURATION_ERROR_ARRAY_OVERFLOW = 9,
        CONFIGURATION_ERROR_DEPENDENCIES = 10,
        CONFIGURATION_ERROR_DUPLICATE_AS = 11,
        CONFIGURATION_ERROR_PASSWORD = 12,
        CONFIGURATION_OK_MORE = 13,
        CONFIGURATION_ERROR_ALREADY_EXISTS = 14,
        CONFIGURATION_ERROR_STOCK_CHANGED = 15
    }
}
