/*
 * Holds the text and callback for a confirm or deny message box: title, message, the two button
 * labels, an opaque data object, and a handler that receives a BeldarexMessageBoxResponseModel.
 * All four text properties turn null into an empty string, so their getters never return null
 * after construction.
 */
using System;

namespace Beldarex.Models
{
    public class BeldarexMessageBoxModel
    {
        internal EventHandler<BeldarexEventArgs<BeldarexMessageBoxResponseModel>> Callback { get; private set; }
        private string confirmTitleTxt;
        internal string ConfirmTitleTxt
        {
            get { return confirmTitleTxt; }
            // Only null is actually changed here, since an empty string is already string.Empty;
            // the other three text setters follow the same rule.
            set
            {
                confirmTitleTxt = value;
                if (string.IsNullOrEmpty(confirmTitleTxt))
                {
                    confirmTitleTxt = string.Empty;
                }
            }
        }
        private string confirmMsgTxt;
        internal string ConfirmMsgTxt
        {
            get { return confirmMsgTxt; }
            set
            {
                confirmMsgTxt = value;
                if (string.IsNullOrEmpty(confirmMsgTxt))
                {
                    confirmMsgTxt = string.Empty;
                }
            }
        }
        private string confirmBtnTxt;
        internal string ConfirmBtnTxt
        {
            get { return confirmBtnTxt; }
            set
            {
                confirmBtnTxt = value;
                if (string.IsNullOrEmpty(confirmBtnTxt))
                {
                    confirmBtnTxt = string.Empty;
                }
            }
        }
        private string denyBtnTxt;
        internal string DenyBtnTxt
        {
            get { return denyBtnTxt; }
            set
            {
                denyBtnTxt = value;
                if (string.IsNullOrEmpty(denyBtnTxt))
                {
                    denyBtnTxt = string.Empty;
                }
            }
        }
        internal object MessageData { get; set; }

        public bool Enabled { get; set; }

        public BeldarexMessageBoxModel(object messageData, string title, string message, string confirm, string deny, EventHandler<BeldarexEventArgs<BeldarexMessageBoxResponseModel>> callback)
        {
            // Every new model starts disabled; nothing in this class sets Enabled to true.
            Enabled = false;
            MessageData = messageData;
            ConfirmTitleTxt = title;
            ConfirmMsgTxt = message;
            ConfirmBtnTxt = confirm;
            DenyBtnTxt = deny;
            // The callback can be set only here and may be null.
            Callback = callback;
        }
    }
}
