using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;

namespace WELVOLIA.Common
{
    /// <summary>
    /// The site's settings, rows of GENERAL_PARAMS, read on a connection of their own.
    /// </summary>
    public static class GeneralParam
    {
        /// <summary>
        /// "1" or "true" is true, "0" or "false" false; a missing row or any other value gives
        /// defaultValue.
        /// </summary>
        public static bool GetBoolean(string group, string subject, bool defaultValue)
        {
            using (var connection = new SqlConnection(WGDB.ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = @pGroup AND GP_SUBJECT_KEY = @pSubject", connection))
                {
                    command.Parameters.Add("@pGroup", SqlDbType.NVarChar).Value = group;
                    command.Parameters.Add("@pSubject", SqlDbType.NVarChar).Value = subject;
                    var text = (command.ExecuteScalar() as string)?.Trim();
                    bool result;
                    if (text == "1" || text == "0")
                    {
                        return text == "1";
                    }
                    return bool.TryParse(text, out result) ? result : defaultValue;
                }
            }
        }
    }

    public static class Misc
    {
        public static bool IsGamingHallModeEnabled()
        {
            return GeneralParam.GetBoolean("GamingHall", "Enabled", false);
        }
    }
}
