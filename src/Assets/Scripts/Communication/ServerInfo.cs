/*
 * Holds the state for one outgoing request and the shared connection settings. RequestContext
 * bundles an HTTP request with its body, a parser that turns the response text into a T, and a
 * completion callback. It also decides whether that completion may still run. ServerContext is a
 * lazily created single instance that holds the base URL, the session cookie and a device token.
 */
using BravoNo;
using System.Net;

public class RequestContext<T>
{
    public HttpWebRequest request;
    public UnityEngine.MonoBehaviour requestingComponent;
    public string sendData;
    public StringToObject<T> Success;
    public GenericCompletion<T> Completion;

    private bool _checkRequestingComponent;

    public RequestContext(HttpWebRequest request, UnityEngine.MonoBehaviour requestingComponent, string sendData, StringToObject<T> Success, GenericCompletion<T> Completion)
    {
        this.request = request;
        this.requestingComponent = requestingComponent;
        this.sendData = sendData;
        this.Success = Success;
        this.Completion = Completion;
        // The owner check is armed only when a component was given, so requests without an owner
        // always keep their completion.
        _checkRequestingComponent = requestingComponent != null;
    }

    public bool ShouldUseCompletion()
    {
        // Uses Unity's overloaded null comparison, so a destroyed component counts as null and its
        // completion is skipped.
        return Completion != null && (!_checkRequestingComponent || (requestingComponent != null && requestingComponent.gameObject != null && requestingComponent.enabled));
    }
}

public class ServerContext
{
    public string url = "https://backend.example";
    public string cookie = null;
    public string deviceToken = null;

    private static ServerContext _Instance = null;
    public static ServerContext Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new ServerContext();
            }
            return _Instance;
        }
    }

    public bool HasCookie => !cookie.IsEmpty();

    public void ClearCookie()
    {
        cookie = null;
    }
}
