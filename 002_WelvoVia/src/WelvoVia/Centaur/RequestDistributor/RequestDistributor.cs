/*
 * Dispatches UI client requests. Each request first passes the rights check, then goes to the
 * first registered handler whose CanHandle accepts it. The order of registration decides which
 * handler wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using WelvoVia.Centaur.ClientAuthentication;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.RequestDistributor
{
    public class RequestDistributor : IUIRequestHandler
    {
        private List<IUIRequestHandler> requestProcessors = new List<IUIRequestHandler>();
        
        protected ClientRightsProvider RightsManager { get; set; }

        public RequestDistributor(ClientRightsProvider rightsManager)
        {
            // A null rights provider is only reported by the assertion. Construction still goes
            // on.
            Trace.Assert(rightsManager != null, "No rightsManager given! RequestDristibutor will crash!");
            RightsManager = rightsManager;
        }

        public void RegisterRequestProcessor(IUIRequestHandler requestHandler)
        {
            if (requestHandler == null)
                throw new ArgumentNullException("requestHandler");

            // The same handler instance is added only once, so it is asked once per request.
            if (!requestProcessors.Contains(requestHandler))
                requestProcessors.Add(requestHandler);
        }

        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The rights check runs before any handler is asked, so a request that is not allowed
            // never reaches them.
            if (!RightsManager.IsAllowed(request))
                throw new InvalidRequestException(RequestErrorType.UserNotLoggedIn,
                                                  "Operation is not allowed. User has to log in first.");

            uint processedByNumProcessors = 0;

            foreach (IUIRequestHandler processor in requestProcessors)
            {
                if (processor.CanHandle(request))
                {
                    // By ref, so a handler can replace the request object the caller sees.
                    processor.HandleClientRequest(ref request);
                    processedByNumProcessors++;

                    break;
                }
            }

            // Reached when the list is empty or no handler accepted the request.
            if (processedByNumProcessors == 0)
                throw new InvalidRequestException(RequestErrorType.OtherError,
                                                  "Operation is not supported by server.");
        }

        /// <summary>
        /// Does not check rights. It returns true on the first accepting handler, and false for an
        /// empty list.
        /// </summary>
        public bool CanHandle(ClientRequestBase request)
        {
            bool canHandle = false;
            foreach (IUIRequestHandler processor in requestProcessors)
            {
                if(canHandle = processor.CanHandle(request))
                {
                    break;
                }
            }
            return canHandle;
        }
    }
}
