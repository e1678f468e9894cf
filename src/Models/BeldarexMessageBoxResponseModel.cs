/*
 * Carries a message box answer: whether it was accepted and a data object; the parameterless
 * constructor leaves them false and null.
 */
namespace Beldarex.Models
{
    public class BeldarexMessageBoxResponseModel
    {
        public object MessageData { get; private set; }
        public bool MessageAccepted { get; private set; }

        public BeldarexMessageBoxResponseModel() { }

        public BeldarexMessageBoxResponseModel(object data, bool accepted)
        {
            MessageData = data;
            MessageAccepted = accepted;
        }
    }
}
