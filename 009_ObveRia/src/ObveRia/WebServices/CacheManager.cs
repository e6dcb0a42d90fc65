using Syncfusion.EJ2.PdfViewer;

namespace ObveRia.WebServices
{
    public class CacheManager : ICacheManager
    {
        private int m_slidingExpiration = 0;

        public CacheManager(int slidingExpiration = 0)
        {
            this.m_slidingExpiration = slidingExpiration;
        }

        public void AddCache(string key, byte[] data)
        {
            AlriDor.Obecne.SessionInfo.SetVariable(key, data);
        }

        /// <summary>
        /// Retrieving and returning the cached document from the cache memory
        /// </summary>
        /// <param name="key">Cache key of the cached document</param>
        public byte[] GetCache(string key)
        {
            byte[] bytes = null;
            var value = AlriDor.Obecne.SessionInfo.GetVariable(key);

            if (value != null)
                bytes = value as byte[];

            return bytes;
        }

        /// <summary>
        /// Remove the cached document from the cache memory
        /// </summary>
        /// <param name="key">Cache key of the cached document</param>
        public void DeleteCache(string key)
        {
            AlriDor.Obecne.SessionInfo.RemoveVariable(key);
        }
    }
}
