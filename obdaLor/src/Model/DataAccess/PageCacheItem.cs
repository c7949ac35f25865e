namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// One page of a data core, as its page list keeps it.
    /// </summary>
    public class PageCacheItem
    {
        public string Number { get; set; }
        public string Section { get; set; }
    }
}
