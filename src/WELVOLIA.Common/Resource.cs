using System.Resources;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Texts shown to users and written to audits, from Resource.resx beside this file.
    /// </summary>
    public static class Resource
    {
        private static readonly ResourceManager Manager = new ResourceManager(typeof(Resource));

        public static string String(string key)
        {
            return Manager.GetString(key);
        }
    }
}
