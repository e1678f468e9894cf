/*
 * Sends the "connect" request through the shared controller base and turns its XML reply into a
 * success flag on a URL model. The plain connect call passes no tag, so the URL it reports is
 * null. The action-complete call first builds the request URL from the same parameters and passes
 * it as tag data, and the completion handler copies that tag into the model before raising the
 * event.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Beldarex.Models;
using Beldarex.Controllers;

namespace Beldarex
{
    internal class BeldarexConnectController : BeldarexController<BeldarexURLModel>
    {       
        internal BeldarexConnectController()
        {
        }
        
        internal void RequestBeldarexConnect()
        {
            this.LaunchCoreRequest(BeldarexConnect.Instance.GenericParameters(), "connect", null);
        }
            
        internal void RequestActionComplete(string actionID)
        {        
            Dictionary<string, string> parameters = BeldarexConnect.Instance.GenericParameters();
            // The action ID goes under "app_id" in the parameter set, so RequestURL and
            // LaunchCoreRequest below both see it.
            parameters["app_id"] = actionID;
            this.LaunchCoreRequest(parameters, "connect", this.RequestURL(parameters, "connect", null));               
        }       
        
        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexURLModel> eventArgs, XElement returnObject, object tagData)  
        {    
            // The tag is the URL string from RequestActionComplete, or null for a plain connect.
            eventArgs.Model.URL = (string)tagData;
            
            if (returnObject != null)
            {
                // Success needs a "Success" child whose text is exactly "true". "True", any other
                // text or a missing element all count as failure.
                if (returnObject.Element ("Success") != null && returnObject.Element ("Success").Value.Equals ("true"))
                {
                    eventArgs.Succeeded=true;                    
                }
                else
                {
                    eventArgs.Succeeded=false;                    
                }
            }
            else
            {
                eventArgs.Succeeded=false;                
            }
            
            this.TriggerEvent (sender, eventArgs);             
        }
    }
}
