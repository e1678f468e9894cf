/*
 * Gives each request controller one download slot and one event. A subclass calls
 * LaunchCoreRequest to start a download or RequestURL to get only its URL. Both rebuild the
 * downloader through PrepareCoreRequest, which hooks the subclass's OnBeldarexRequestCompleted as
 * the completion callback together with the tag data. The subclass parses the reply there and
 * reports through TriggerEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Beldarex.Controllers
{
    /// <summary>
    /// Base for each request controller. It holds at most one request at a time and passes
    /// completions on through BeldarexEventHandler.
    /// </summary>
    internal abstract class BeldarexController<T> where T : new()
    {
        /// <summary>
        /// Replaced by each prepared request and kept afterwards, so IsBusy and the busy checks
        /// read the latest one.
        /// </summary>
        private BeldarexCoreDownloadString<T> coreRequest;

        private event EventHandler<BeldarexEventArgs<T>> beldarexEventHandler;
        
        internal event EventHandler<BeldarexEventArgs<T>> BeldarexEventHandler
        {
            add { this.beldarexEventHandler += value; }
            remove {this.beldarexEventHandler -= value; }
        }

        internal bool IsBusy
        {
            // False before any request has been prepared.
            get{return this.coreRequest != null && this.coreRequest.IsBusy;}
        }

        internal BeldarexController()
        {
        }
        
        protected internal abstract void OnBeldarexRequestCompleted(object sender, BeldarexEventArgs<T> eventArgs, XElement returnObject, object tagData);  

        protected internal void LaunchCoreRequest(Dictionary<string, string> parameters, string urlSeed, object tagData)
        {
            this.PrepareCoreRequest(parameters, urlSeed, tagData);

            // After a refused busy call, coreRequest is still the running request and still busy,
            // so this check keeps it from being launched a second time.
            if (this.coreRequest != null && !this.coreRequest.IsBusy)   
            {
                this.coreRequest.LaunchConnection();
            }
        }        
        
        protected internal string RequestURL(Dictionary<string, string> parameters, string urlSeed, object tagData)
        {
            this.PrepareCoreRequest(parameters, urlSeed, tagData);
            
            if (this.coreRequest != null && !this.coreRequest.IsBusy)
            {
                // Returns the URL of the freshly prepared downloader without starting it. Null
                // means a previous request was still running and an error event has already been
                // raised.
                return this.coreRequest.RequestURL();
            }
    
            return null;   
        }		

        private void PrepareCoreRequest(Dictionary<string, string> parameters, string urlSeed, object tagData)
        {            
            // A busy controller reports failure to its own subscribers with the RequestTimeOut
            // type and leaves the running request in place.
            if (this.coreRequest != null && this.coreRequest.IsBusy)
            {
                BeldarexEventArgs<T> eventArgs = new BeldarexEventArgs<T>();
                eventArgs.ErrorType = BeldarexResponseError.RequestTimeOut;
                eventArgs.ErrorMessage = "LaunchCoreRequest cannot be called until the previous request from server has finished.";
                eventArgs.Succeeded = false;
                this.TriggerEvent(this, eventArgs);
                
                return;
            }
            
            // With null parameters the seed is passed alone to the factory. The video click calls
            // use this path with a full click URL as the seed.
            if (parameters != null)
            {
                this.coreRequest = BeldarexCoreFactory.CreateStringDownloader<T>(parameters, urlSeed, 
                                        new BeldarexCoreDownloadString<T>.DownloadBeldarexStringCompletedEventHandler(OnBeldarexRequestCompleted), tagData);    
            }
            else
            {
                this.coreRequest = BeldarexCoreFactory.CreateStringDownloader<T>(urlSeed, 
                                        new BeldarexCoreDownloadString<T>.DownloadBeldarexStringCompletedEventHandler(OnBeldarexRequestCompleted), tagData);
            }   
        }

        protected internal void TriggerEvent(object sender, BeldarexEventArgs<T> beldarexEventArgs)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot make the call hit null.
            EventHandler<BeldarexEventArgs<T>> handler = this.beldarexEventHandler;
            if (handler != null)
            {
                handler(sender, beldarexEventArgs);
            }
        }        
    }
}
