/*
 * Fits into WCF as an endpoint behavior and attaches a dispatch message inspector, which stamps
 * each outgoing reply with open CORS headers. The inspector changes no request; it only acts when
 * a reply is about to be sent. Three of the behavior members are empty, because bindings, clients
 * and validation are left as they are.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ObsaLia
{
    /// <summary>
    /// Lets a web page of another origin call the service, by adding the CORS headers to each
    /// response of the endpoint.
    /// </summary>
    class EnableCorsEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // WCF calls this once as the host opens, so this single inspector handles every reply
            // on the endpoint.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new CorsHeaderInspector());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        private class CorsHeaderInspector : IDispatchMessageInspector
        {
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                // The reply step needs no state from the request, so no correlation object is
                // passed on.
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                HttpResponseMessageProperty httpResponse;
                // A reply built without HTTP details has no such property, so one is added;
                // without it the headers would never be sent.
                if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out object property))
                    httpResponse = (HttpResponseMessageProperty)property;
                else
                {
                    httpResponse = new HttpResponseMessageProperty();
                    reply.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                }
                // The wildcard lets a page from any origin read the reply; browsers refuse
                // credentialed requests under a wildcard origin.
                httpResponse.Headers["Access-Control-Allow-Origin"] = "*";
                httpResponse.Headers["Access-Control-Allow-Methods"] = "GET, POST, OPTIONS";
                httpResponse.Headers["Access-Control-Allow-Headers"] = "Content-Type, Accept";
            }
        }
    }
}
