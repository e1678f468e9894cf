/*
 * Holds one settable URL, used as event data by the connect and offers controllers.
 */
namespace Beldarex.Models
{
    public class BeldarexURLModel
    {
        #region Public Properties
        public string URL { get; set; }
        #endregion

        public BeldarexURLModel() { }
    }
}
