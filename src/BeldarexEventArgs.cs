using System;

namespace Beldarex
{
    /// <summary>
    /// Used for all server communications.
    /// </summary>
    /// <typeparam name="T">Object type, contained in BeldarexEventArgs.</typeparam>
    public partial class BeldarexEventArgs<T> : EventArgs, IBeldarexEventArgs where T : new()
    {
        public T Model { get; set; }

        public bool Succeeded { get; set; }

        public BeldarexResponseError ErrorType { get; set; }

        public string ErrorMessage { get; set; }

        public BeldarexEventArgs ()
            : this((IBeldarexEventArgs)null)
        {
        }

        /// <summary>
        /// Starts Model as a new T, so controllers can write into it at once.
        /// </summary>
        public BeldarexEventArgs (IBeldarexEventArgs beldarexEventArgs)
            : this(beldarexEventArgs, new T())
        {
        }

        /// <summary>
        /// Copies the status from the given arguments. With null, it starts as succeeded, which is
        /// why controllers only ever clear Succeeded.
        /// </summary>
        public BeldarexEventArgs (IBeldarexEventArgs beldarexEventArgs, T model)
        {
            this.Model = model;

            if (beldarexEventArgs != null)
            {
                this.Succeeded = beldarexEventArgs.Succeeded;
                this.ErrorType = beldarexEventArgs.ErrorType;
                this.ErrorMessage = beldarexEventArgs.ErrorMessage;
            }
            else
            {
                this.Succeeded = true;
            }
        }
    }
}
