namespace Beldarex.Models
{
    /// <summary>
    /// One banner ad: the size asked for, the address a tap opens and the decoded image bytes.
    /// </summary>
    public class BeldarexBannerAdModel
    {
        #region Public Properties
        public string Size { get; set; }
        public string ClickURL { get; set; }
        public byte[] ImageData { get; set; }
        #endregion

        public BeldarexBannerAdModel() { }
    }
}
