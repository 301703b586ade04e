/*
 * Stands in for the network layer of a RemoteObjectManager in tests. An extension method builds a
 * mock that holds either a canned success or a canned failure, then assigns it as the manager's
 * implementation, so later requests reach SendRequest here instead of the network. SendRequest
 * records its arguments and sets wasCalled, then reports the canned outcome to the delegate (the
 * manager itself) and to the request's completion callback.
 */
using System;
using System.Net;
using BravoNo.Networking;
using UnityEngine;

namespace KR2.Tests {
public class MockRemoteObjectManagerImplementation<T> : IRemoteObjectManagerImplementation {
  private IRemoteObjectManagerDelegate _delegate;
  public IRemoteObjectManagerDelegate Delegate => _delegate;

  public RequestFailureInfo failureInfo;
  public RequestSuccessInfo<T> successInfo;

  public bool          wasCalled;
  public HttpWebRequest request;
  public MonoBehaviour requestingComponent;
  public string        sendData;

  public MockRemoteObjectManagerImplementation(IRemoteObjectManagerDelegate Delegate) {
    _delegate = Delegate;
  }

  public void SendRequest<T1>(HttpWebRequest request, MonoBehaviour requestingComponent, string sendData,
      StringToObject<T1> Success, GenericCompletion<T1> Completion) {
    wasCalled = true;

    this.request = request;
    this.requestingComponent = requestingComponent;
    this.sendData = sendData;

    // A success outcome wins when both are set. If neither is set, only the recorded fields change
    // and no callback runs.
    if (successInfo != null) {
      var json = successInfo.responseObject.ToJSON();
      Delegate.SucceedRequest(successInfo, null, json);
      if (Completion != null) {
        // Round-trips the response through JSON and the caller's parser, so the completion sees
        // what real parsing would produce. The parsed value also replaces the stored response for
        // later calls.
        if (Success != null) successInfo.responseObject = (T) Convert.ChangeType(Success(json), typeof(T));
        Completion((T1) Convert.ChangeType(successInfo.responseObject, typeof(T)), null, RequestStatus.Success);
      }
    } else if (failureInfo != null) {
      Delegate.FailRequest(failureInfo);
      if (Completion != null) {
        Completion(default, failureInfo.error, failureInfo.status);
      }
    }
  }
}

public static class MockRemoteObjectManagerImplementationExtensions {
  /// <summary>
  /// The type argument is bool only because a failure carries no response object. The defaults pair
  /// a 500 status code with the NoInternet request status.
  /// </summary>
  public static MockRemoteObjectManagerImplementation<bool> MockFailure(this RemoteObjectManager self,
      string errorMessage = "Mock Failure!",
      HttpStatusCode statusCode = HttpStatusCode.InternalServerError,
      RequestStatus status = RequestStatus.NoInternet) {
    var implementation = new MockRemoteObjectManagerImplementation<bool>(self) {
        failureInfo = new RequestFailureInfo {
            status = status,
            statusCode = statusCode,
            error = new RemoteObjectManager.Error {
                message = errorMessage,
            },
        },
    };
    self.implementation = implementation;
    return implementation;
  }

  public static MockRemoteObjectManagerImplementation<T> MockSuccess<T>(this RemoteObjectManager self,
      T responseObject,
      HttpStatusCode statusCode = HttpStatusCode.OK) {
    var implementation = new MockRemoteObjectManagerImplementation<T>(self) {
        successInfo = new RequestSuccessInfo<T>() {
            statusCode = statusCode,
            responseObject = responseObject,
        },
    };
    self.implementation = implementation;
    return implementation;
  }
}
}
