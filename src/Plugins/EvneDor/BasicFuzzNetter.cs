using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using System;
using System.Text;

namespace EvneDor {
    /// <summary>
    /// Batches FuzzNetRequests into one POST to "/api" as {"r": [...]}. It matches the server's "r"
    /// array back to the requests by position, then runs the per-request callbacks.
    /// </summary>
    public class BasicFuzzNetter {
        /// <summary>
        /// Sent as its integer value in the "errormode" header, so THROW_ERROR goes out as "0" and
        /// REPORT_ERROR as "1". Reordering the members changes what the server receives.
        /// </summary>
        public enum ErrorMode {
            THROW_ERROR,
            REPORT_ERROR
        }
        public class Options {
            public ErrorMode errorMode;
            /// <summary>
            /// When true, an HTTP failure gives every request in the batch a
            /// FuzznetNetworkAccessError. When false, those requests get neither error nor
            /// response, and HandleCallbacks skips them.
            /// </summary>
            public bool networkErrorAsFuzzNetError;
        }

        public string ClientVersion, ClientPlatform, ClientBuildType;
        string requiredClientVersion;
        public string RequiredClientVersion { get { return requiredClientVersion; } }

        public Options defaultOptions { get; set; }

        public List<string> endPointUrls { get; set; }

        public BasicFuzzNetter (List<string> endPointUrls) {
            this.endPointUrls = new List<string>();
            Debug.Log ("EndpointURLs nulled! no server connection possible!");
            // Default options are THROW_ERROR with networkErrorAsFuzzNetError false.
            defaultOptions = new Options {errorMode = ErrorMode.THROW_ERROR};
            ClientPlatform = "android";

            // Asynchronous: requiredClientVersion stays null until this completes, and becomes "0"
            // on any HTTP error.
            FuzzNetWWWSpool.Singleton.SendRequest(endPointUrls.ToArray(), "/required-client-version/" + ClientPlatform, new Action<WWW>(www => {
            
                if (string.IsNullOrEmpty (www.error)) {
                    requiredClientVersion = www.text;
                    Debug.Log ("[FuzzNet] Minimum Client Version for platform '" + ClientPlatform + "' is " + requiredClientVersion);
                    
                } else {
                    requiredClientVersion = "0";
                    Debug.Log ("[FuzzNet] Could not get required client version from fuzznet! its okay, theres no server anyways");
                }

            }));
        }

        /// <summary>
        /// this(endPointUrls) runs first, so the version request is already queued before
        /// defaultOptions is replaced.
        /// </summary>
        public BasicFuzzNetter(List<string> endPointUrls, Options defaultOptions) : this(endPointUrls) {
            this.defaultOptions = defaultOptions;
        }

        /// <summary>
        /// Callback for responses from the Fuzznet used by the client-side code. Corresponds to an individual (callback-added) request.
        /// </summary>
        /// <param name="request">individual fuzznet request</param>
        public delegate void RequestResponseDelegate (FuzzNetRequest request);

        /// <summary>
        /// Callback for responses from the Fuzznet used internally, never exposed to the client-side code.
        /// Corresponds to the actual fuzznet server requests (which might incorporate multimple fuzznet client requests).
        /// </summary>
        /// <param name="request">Array of requests</param>
        /// <param name="continueProcessingCallback">Callback delegate used to signal that the FuzzNetter should continue with normal processing.</param>
        public delegate void AllRequestResponsesDelegate (FuzzNetRequest[] request, HandleCallbacksDelegate continueProcessingCallback);
        public delegate void HandleCallbacksDelegate(FuzzNetRequest[] requests);

        protected AllRequestResponsesDelegate _OnResponseReceivedForRequests;

        /// <summary>
        /// This is the event that gets called when the fuzznetter gets a result from the server.
        /// This can be used to change the result behaviour on the client side.
        /// If EventHandler is not null, you will need to call the continueProcessingCallback argument to signal that the FuzzNetter should continue with its normal processing.
        /// </summary>
        /// <remarks>
        /// HandleCallbacksDelegate continueProcessingCallback must be set by EventHandler when turning this event into a single response package.
        /// </remarks>
        public event AllRequestResponsesDelegate OnResponseReceivedForRequests {
            // Only one handler is kept; adding replaces any existing one rather than combining
            // them.
            add {
                if (_OnResponseReceivedForRequests != null)
                    Debug.LogWarning ("[FuzzNet] OnResponseReceivedForRequests is being set, but it is not null! Replacing existing callback...");
                _OnResponseReceivedForRequests = value;
            }
            remove {
                // Clears the handler whichever delegate is passed to remove.
                _OnResponseReceivedForRequests = null;
            }
        }


        public delegate void HttpErrorCallbackDelegate(WWW www);

        public event HttpErrorCallbackDelegate httpErrorCallback;

        public Action<FuzzNetRequest> defaultFuzzNetErrorCallback { get; set; }

        public void SafelyAddEndpoint (string endpointkey) {
            foreach (string key in endPointUrls) {
                
                if (key.ToLowerInvariant () == endpointkey.ToLowerInvariant ())
                    return;
            }
            endPointUrls.Add (endpointkey);
        }

        // A request to send through this fuzznetter: its headers and callback are set on it before Send.
        public FuzzNetRequest CreateRequest (FuzzNetRequest request) {
            return request;
        }

        public void Send (FuzzNetRequest request, RequestResponseDelegate callback) {
            // Overwrites any callback already on the request. The request is then sent with
            // defaultOptions.
            request.fuzznetRequestCompleteCallback = new Action<FuzzNetRequest>(callback);
            Send(request);
        }

        public void Send (FuzzNetRequest request) {
            Send(new FuzzNetRequest[] { request }, null);
        }

        public void Send (FuzzNetRequest request, Options options) {
            Send (new FuzzNetRequest[] { request }, options);
        }

        public virtual void Send (FuzzNetRequest[] requests, Options options) {

            // Null options fall back to defaultOptions, so defaultOptions must not be null here.
            if (options == null) options = defaultOptions;

            Dictionary<string, string> headers = new Dictionary<string, string>();
            // Every request writes into one shared header dictionary after the client headers, so
            // a single header set goes with the whole batch.
            PopulateRequestHeaders(headers, options);
            foreach (FuzzNetRequest request in requests) request.PopulateHeaders(headers);

            StringBuilder requestStringBuilder = new StringBuilder();
            requestStringBuilder.Append("{\"r\": [");

            foreach (FuzzNetRequest request in requests) {
                // The comma goes before every entry that is not the same object as the first
                // request.
                if (request != requests[0]) requestStringBuilder.Append(",");
                requestStringBuilder.Append(request.Serialise());

                // Results are cleared so that HandleCallbacks can tell which requests received
                // nothing this round.
                request.fuzznetError = null;
                request.fuzznetResponse = null;
            }

            requestStringBuilder.Append("]}");

            // Without the spool nothing is sent and no callback of any kind runs.
            if (FuzzNetWWWSpool.Singleton != null) {
                
                FuzzNetWWWSpool.Singleton.SendRequest (endPointUrls.ToArray (), "/api", 
                    GenerateRequestBytes(requestStringBuilder.ToString()), headers,
                    new Action<WWW> (www => {
                        
                        // Per-request results are filled in before any callback runs.
                        if (string.IsNullOrEmpty (www.error)) {
                            HandleResponses(www, requests, options);
                        } else {
                            HandleHTTPError (www, requests, options);
                        }

                        // With a handler set, per-request callbacks run only when the handler
                        // invokes the HandleCallbacks it is given.
                        if (_OnResponseReceivedForRequests != null) {
                            _OnResponseReceivedForRequests (requests, HandleCallbacks);
                        } else {
                            HandleCallbacks (requests);
                        }
                    })
                );

            } else {
                Debug.LogError("[FuzzNet] The FuzzNetWWWSpool is not ready yet.");
            }
        }

        protected virtual byte[] GenerateRequestBytes(string requestString) {
            return new System.Text.UTF8Encoding().GetBytes(requestString);
        }

        /// <summary>
        /// The request's own callback runs before defaultFuzzNetErrorCallback, so an error reaches
        /// both. A request with neither error nor response gets neither callback.
        /// </summary>
        protected void HandleCallbacks(FuzzNetRequest[] requests) {
            for (int i = 0; i < requests.Length; i++) {
                // request had no response and fuzznetError was never assigned, this is people hacking their code to skip stuffs and we should catch this
                if (requests[i].fuzznetError == null && requests[i].fuzznetResponse == null) {
                    Debug.LogWarning("[FuzzNet] FuzzNetResponse is empty and no FuzzNetError generated. Skipping callback.");
                    continue;
                }
                
                if (requests[i].fuzznetRequestCompleteCallback != null) {
                    
                    requests[i].fuzznetRequestCompleteCallback(requests[i]);
                }
                if (requests[i].fuzznetError != null && defaultFuzzNetErrorCallback != null) {
                    
                    defaultFuzzNetErrorCallback(requests[i]);
                }
            }
        }

        /// <summary>
        /// Handles the parsing of responses etc.
        /// Modularising these methods allows us to override client behaviours without needing to take full responsibility
        /// for a fuzznetter, but if you want to you can obviously rewrite everything if you like.
        /// </summary>
        public virtual void HandleResponses(WWW www, FuzzNetRequest[] requests, Options options) {
            // The encrypted subclass overrides this overload to decode the raw bytes first.
            HandleResponses(www.text, requests, options);
        }

        /// <summary>
        /// Handles the parsing of responses etc.
        /// Modularising these methods allows us to override client behaviours without needing to take full responsibility
        /// for a fuzznetter, but if you want to you can obviously rewrite everything if you like.
        /// </summary>
        public virtual void HandleResponses(string responseString, FuzzNetRequest[] requests, Options options) {
            // should be in format
            // { "r" : [...] }

            Dictionary<string, object> dictionary = Json.Deserialize(responseString) as Dictionary<string, object>;
            // Exceptions here propagate out of the spool callback, so neither the response handler
            // nor any request callback runs.
            if (dictionary == null) {
                throw new UnityException("[FuzzNet] Fatal Error: Returned data is not JSON parsable. This should never happen. " + responseString);
            }

            // A missing "r" key throws KeyNotFoundException from the indexer. The check below
            // covers an "r" that is not an array.
            List<object> responses = dictionary["r"] as List<object>;
            if (responses == null) {
                throw new UnityException("[FuzzNet] Fatal Error: Returned JSON is not in correct format, must have a root array called r. " + responseString);
            }

            // match objects to requests
            int responseIndex = 0;
            // The nth response fills requests[n]. More responses than requests throws
            // IndexOutOfRangeException; with fewer, the remaining requests keep no result and are
            // skipped. A non-object entry throws InvalidCastException.
            foreach (Dictionary<string, object> dictioanryResponse in responses) {
                FuzzNetResponse response = (FuzzNetResponse)FuzzNetObjectCreator.CreateObject((string)dictioanryResponse["$classname"]);

                if (response == null) {
                    Debug.LogError ("[FuzzNet] Server Error: " + (string)dictioanryResponse["$classname"] + " is not a valid return type.");
                    // The index still advances so that later responses stay aligned with their
                    // requests.
                    responseIndex++;
                    continue;
                }

                response.Deserialise(dictioanryResponse);

                // is it an error
                if (response is FuzzNetError) {
                    requests[responseIndex].fuzznetError = (FuzzNetError)response;
                    requests[responseIndex].fuzznetResponse = null;
                    // Session authentication errors are stored but not logged.
                    if(!(response is SessionAuthenticationError)) {
                        Debug.LogWarning("[FuzzNet] Server FuzzNetError message: " + requests[responseIndex].fuzznetError.message);
                    }
                } else {
                    requests[responseIndex].fuzznetError = null;
                    requests[responseIndex].fuzznetResponse = response;
                }

                responseIndex++;
            }
        }

        public virtual void HandleHTTPError(WWW www, FuzzNetRequest[] requests, Options options) {
            if (options.networkErrorAsFuzzNetError) {
                // One error instance is shared by every request in the batch.
                FuzznetNetworkAccessError error = new FuzznetNetworkAccessError();
                error.message = www.error;
                foreach (FuzzNetRequest request in requests) {
                    request.fuzznetError = error;
                }
            }

            // A registered handler replaces the error log rather than adding to it.
            if (httpErrorCallback != null)
                httpErrorCallback(www);
            else
                Debug.LogError("[FuzzNet] Uncaught WWW Error: " + www.error);
        }

        public virtual void PopulateRequestHeaders(Dictionary<string, string> headers, Options options) {

            // actual data is sent in POST

            headers["errormode"] = ((int)options.errorMode).ToString();
            
            if (ClientVersion != null)
                headers["clientversion"] = ClientVersion;

            if (ClientPlatform != null)
                headers["clientplatform"] = ClientPlatform;

            if (ClientBuildType != null)
                headers["clientbuildtype"] = ClientBuildType;
        }
    }
}
