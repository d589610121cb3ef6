namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// What data source to use when looking up an item.  The server is generally used unless
    /// it isn't available.
    /// 
    /// The semantics are very similar to System.Threading.Tasks.TaskCreationOptions.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Try to read from the network, falling back to the cache on a failure.
        /// </summary>
        ReadCacheOrNetwork,
        /// <summary>
        /// Try to read from the network, returning a failure if the network is
        /// not available. Prefer CacheOrNetwork.
        /// </summary>
        ReadNetworkOnly,
    }




}
