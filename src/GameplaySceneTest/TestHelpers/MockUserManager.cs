/*
 * Logs a test user in by adding a RemoteUserManager to the given object, mocking a successful
 * login with a confirmed user, and storing a test cookie from the login's completion callback.
 */
using System;
using BravoNo.Networking;
using UnityEngine;

namespace KR2.Tests {
public static class MockUserManager {
  public static void Login(GameObject gameObject) {
    var userManager = gameObject.AddComponent<RemoteUserManager>();
    userManager.MockSuccess(new RemoteUserManager.LoginResponse {
        user = new User {
            confirmedAt = DateTime.UtcNow,
        },
    });
    userManager.Login(null, null, userManager,
        (RemoteUserManager.LoginResponse loginResponse, RemoteObjectManager.Error error,
            RequestStatus requestStatus) => {
          //Simulation of a valid login
          ServerContext.Instance.cookie = "test-cookie";
        }
    );
  }
}
}
