/*
 * Sends HTTP requests on worker threads and queues each result as an action, which
 * CompleteFinishedRequests later runs on the thread that calls it. There, Complete maps the
 * response to a RequestStatus and tells the delegate of the success or failure. On success it
 * converts the body with the caller's Success converter, or else from JSON, and then calls
 * Completion if the request context allows it. A failure gets its error from the JSON body or,
 * when that has no message, from a localized fallback. The queue of finished requests is static
 * and shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

namespace BravoNo.Networking
{
    /// <summary>
    /// Success for any 2xx code, NoInternet when there is no response (also when its body could not
    /// be read), PreconditionFailed for 412, Forbidden for 403, and Unknown for any other code or a
    /// success body that fails to convert.
    /// </summary>
    public enum RequestStatus
    {
        Success,
        NoInternet,
        PreconditionFailed,
        Forbidden,
        Unknown,
    }

    public class RequestSuccessInfo<T>
    {
        public HttpStatusCode statusCode;
        public T responseObject;
    }

    public class RequestFailureInfo
    {
        public RequestStatus status;
        public HttpStatusCode statusCode;
        public RemoteObjectManager.Error error;
    }

    public interface IRemoteObjectManagerDelegate
    {
        void SucceedRequest<T>(RequestSuccessInfo<T> successInfo, HttpWebResponse response, string responseString);
        void FailRequest(RequestFailureInfo failureInfo);
    }

    public interface IRemoteObjectManagerImplementation
    {
        void SendRequest<T>(HttpWebRequest request, MonoBehaviour requestingComponent, string sendData, StringToObject<T> Success, GenericCompletion<T> Completion);
    }

    /// The game's own implementation: the HTTP exchange runs on a worker thread, its completion on the Unity thread
    /// (in the next RemoteObjectManager.Update).
    public class RemoteObjectManagerImplementation : IRemoteObjectManagerImplementation
    {
        /// <summary>
        /// A concurrent queue, because worker threads enqueue while the caller of
        /// CompleteFinishedRequests dequeues.
        /// </summary>
        static readonly ConcurrentQueue<Action> _finishedRequests = new ConcurrentQueue<Action>();

        readonly IRemoteObjectManagerDelegate _delegate;

        public RemoteObjectManagerImplementation(IRemoteObjectManagerDelegate Delegate)
        {
            _delegate = Delegate;
        }

        /// <summary>
        /// Runs every queued completion in arrival order, including any queued while it drains. If
        /// one throws, the loop stops and the rest stay queued for the next call.
        /// </summary>
        public static void CompleteFinishedRequests()
        {
            Action completion;
            while (_finishedRequests.TryDequeue(out completion))
            {
                completion();
            }
        }

        public void SendRequest<T>(HttpWebRequest request, MonoBehaviour requestingComponent, string sendData, StringToObject<T> Success, GenericCompletion<T> Completion)
        {
            // The context is built before the task starts, so the completion closure carries the
            // caller's component, converter and callback.
            var context = new RequestContext<T>(request, requestingComponent, sendData, Success, Completion);
            Task.Run(() =>
            {
                HttpWebResponse response = null;
                string responseString = null;
                try
                {
                    // A body is written only when there is send data, encoded as UTF-8.
                    if (sendData != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(sendData);
                        using (var stream = request.GetRequestStream())
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception e)
                {
                    // GetResponse throws a WebException for a non-2xx status; its response is kept
                    // so that 4xx and 5xx replies still carry their code and body. Any other
                    // failure leaves the response null, which counts as NoInternet.
                    response = (e as WebException)?.Response as HttpWebResponse;
                }
                if (response != null)
                {
                    try
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            responseString = reader.ReadToEnd();
                        }
                    }
                    catch (Exception)
                    {
                        // A body that cannot be read turns the whole request into NoInternet.
                        response.Close();
                        response = null;
                        responseString = null;
                    }
                }
                // Only queued here, so the delegate and Completion run later, on the thread that
                // calls CompleteFinishedRequests.
                _finishedRequests.Enqueue(() => Complete(context, response, responseString));
            });
        }

        /// <summary>
        /// The using block disposes the response after the callbacks have run, and does nothing
        /// when it is null. Exceptions other than JsonException, from the delegate or the
        /// converter, propagate to CompleteFinishedRequests.
        /// </summary>
        void Complete<T>(RequestContext<T> context, HttpWebResponse response, string responseString)
        {
            using (response)
            {
                var status = StatusOf(response);
                if (status != RequestStatus.Success)
                {
                    Fail(context, status, response, ErrorOf(status, response, responseString));
                    return;
                }
                var successInfo = new RequestSuccessInfo<T> { statusCode = response.StatusCode };
                try
                {
                    // The delegate hears of the success before the body is converted, so a body
                    // that fails to convert reaches it as a success followed by a failure.
                    _delegate.SucceedRequest(successInfo, response, responseString);
                    successInfo.responseObject = context.Success != null ? context.Success(responseString) : ToObject<T>(responseString);
                }
                catch (JsonException)
                {
                    Fail(context, RequestStatus.Unknown, response, new RemoteObjectManager.Error { message = ScriptLocalization.Errors.CORRUPT_RESPONSE_DATA });
                    return;
                }
                if (context.ShouldUseCompletion())
                {
                    context.Completion(successInfo.responseObject, null, status);
                }
            }
        }

        void Fail<T>(RequestContext<T> context, RequestStatus status, HttpWebResponse response, RemoteObjectManager.Error error)
        {
            // statusCode is 0 when no response arrived.
            var failureInfo = new RequestFailureInfo { status = status, statusCode = response?.StatusCode ?? 0, error = error };
            _delegate.FailRequest(failureInfo);
            if (context.ShouldUseCompletion())
            {
                context.Completion(default, error, status);
            }
        }

        /// <summary>
        /// For example, 204 gives Success, 412 PreconditionFailed, and 503 Unknown.
        /// </summary>
        static RequestStatus StatusOf(HttpWebResponse response)
        {
            if (response == null) return RequestStatus.NoInternet;
            var code = (int)response.StatusCode;
            if (code >= 200 && code < 300) return RequestStatus.Success;
            if (response.StatusCode == HttpStatusCode.PreconditionFailed) return RequestStatus.PreconditionFailed;
            if (response.StatusCode == HttpStatusCode.Forbidden) return RequestStatus.Forbidden;
            return RequestStatus.Unknown;
        }

        /// <summary>
        /// A JSON error body that has a message is returned as it is. A body of {"code":7} with no
        /// message keeps code 7 and gets the message UNKNOWN. A 503 with an empty body gives code 0
        /// and UNDER_MAINTENANCE.
        /// </summary>
        static RemoteObjectManager.Error ErrorOf(RequestStatus status, HttpWebResponse response, string responseString)
        {
            RemoteObjectManager.Error error = null;
            try
            {
                error = responseString.IsEmpty() ? null : GenericHelper.FromJSON<RemoteObjectManager.Error>(responseString);
            }
            catch (JsonException) { }
            if (error == null || error.message.IsEmpty())
            {
                error = new RemoteObjectManager.Error { code = error?.code ?? 0 };
                // The NoInternet case is tested first, so the response, which is null then, is
                // never read.
                error.message = status == RequestStatus.NoInternet ? ScriptLocalization.Errors.NO_INTERNET
                    : response.StatusCode == HttpStatusCode.ServiceUnavailable ? ScriptLocalization.Errors.UNDER_MAINTENANCE
                    : ScriptLocalization.Errors.UNKNOWN;
            }
            return error;
        }

        /// Without a Success converter, a bool request succeeds with true and any other type is read from the JSON.
        static T ToObject<T>(string responseString)
        {
            // A bool result is true without reading the body, so an empty body works.
            if (typeof(T) == typeof(bool)) return (T)(object)true;
            return GenericHelper.FromJSON<T>(responseString);
        }
    }
}
