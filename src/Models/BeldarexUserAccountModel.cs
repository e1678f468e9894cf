namespace Beldarex.Models
{
    /// <summary>
    /// The user's balance. It is the payload type for the points events.
    /// </summary>
    public class BeldarexUserAccountModel
    {
        public enum PointsType
        {
            PointsRefreshed,
            PointsSpent,
            PointsAwarded,
            PointsEarned
        }

        #region Public Properties
        public int Points { get; set; }
        public string CurrencyName { get; set; }
        public string PointsID { get; set; }
        public PointsType Type { get; set; }
        #endregion

        public BeldarexUserAccountModel() { }
    }
}
