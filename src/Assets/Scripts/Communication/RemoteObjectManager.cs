/*
 * Base for the Remote*Manager components. It builds JSON HTTP requests against ServerContext's
 * URL, adding its cookie and device token, and hands them to an IRemoteObjectManagerImplementation
 * for sending. Finished requests are completed by the static CompleteFinishedRequests call made
 * from each manager's Update. Failures are logged and then broadcast through the static
 * OnRequestFailed event.
 */
using BravoNo;
using BravoNo.Networking;
using System;
using System.Net;
using UnityEngine;

public delegate void GenericCompletion<T>(T result, RemoteObjectManager.Error error, RequestStatus status);
public delegate T StringToObject<T>(string responseString);

public class RemoteObjectManager : MonoBehaviour, IRemoteObjectManagerDelegate
{
    #region Classes

    public class Error
    {
        public string message;
        public int code;
    }

    #endregion

    const string DEVICE_TOKEN_HEADER = "Device-Token";

    /// <summary>
    /// Static, so a single subscriber hears failures from every manager subclass.
    /// </summary>
    public static event Action<RequestFailureInfo> OnRequestFailed;

    public IRemoteObjectManagerImplementation implementation;

    #region MonoBehaviour

    protected virtual void Awake()
    {
        // An implementation assigned before Awake is kept; only a null field gets the default
        // implementation, which is bound to this manager.
        if (implementation == null)
        {
            implementation = new RemoteObjectManagerImplementation(this);
        }
    }

    protected virtual void Update()
    {
        // A static call, so every manager instance drives it from its own Update each frame.
        RemoteObjectManagerImplementation.CompleteFinishedRequests();
    }

    #endregion

    #region Requests

    protected HttpWebRequest GETRequest(string path) { return Request("GET", path); }
    protected HttpWebRequest POSTRequest(string path) { return Request("POST", path); }
    protected HttpWebRequest PUTRequest(string path) { return Request("PUT", path); }
    protected HttpWebRequest DELETERequest(string path) { return Request("DELETE", path); }

    static HttpWebRequest Request(string method, string path)
    {
        var context = ServerContext.Instance;
        var request = (HttpWebRequest)WebRequest.Create(context.url + path);
        request.Method = method;
        request.ContentType = "application/json";
        request.Accept = "application/json";
        if (context.HasCookie)
        {
            // Only the stored cookie's first segment, before the first ';', is sent; for example,
            // "sid=abc; Path=/" becomes "sid=abc".
            request.Headers[HttpRequestHeader.Cookie] = context.cookie.Split(';')[0];
        }
        if (!context.deviceToken.IsEmpty())
        {
            request.Headers[DEVICE_TOKEN_HEADER] = context.deviceToken;
        }
        return request;
    }

    protected void SendRequest<T>(HttpWebRequest request, MonoBehaviour requestingComponent = null, string sendData = null, StringToObject<T> Success = null, GenericCompletion<T> Completion = null)
    {
        implementation.SendRequest(request, requestingComponent, sendData, Success, Completion);
    }

    public virtual void SucceedRequest<T>(RequestSuccessInfo<T> successInfo, HttpWebResponse response, string responseString)
    {
    }

    public virtual void FailRequest(RequestFailureInfo failureInfo)
    {
        this.LogError($"Request failed ({(int)failureInfo.statusCode} {failureInfo.status}): {failureInfo.error?.message}");
        OnRequestFailed?.Invoke(failureInfo);
    }

    #endregion
}
