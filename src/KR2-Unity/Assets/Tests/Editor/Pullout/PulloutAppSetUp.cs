using System;
using System.IO;
using BravoNo;
using Newtonsoft.Json;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests.Pullout {
// What Unity's play mode gave these tests: the app running (the AppInitializer of its first scene, as host/ builds
// it, in the Test environment) with a data folder of its own.
[SetUpFixture]
public class PulloutAppSetUp {
  private string _dataPath;

  [OneTimeSetUp]
  public void StartApp() {
    // Each run gets a new GUID folder, so persisted data never carries over between runs; teardown
    // deletes it recursively.
    _dataPath = Path.Combine(Path.GetTempPath(), "KR2Tests", Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(_dataPath);
    Engine.persistentDataPath = _dataPath;
    var jsonSettings = new JsonSerializerSettings();
    // Settings that are already installed are kept; empty settings are set only when none exist.
    JsonConvert.DefaultSettings = JsonConvert.DefaultSettings ?? (() => jsonSettings);
    Program.environment = Env.Type.Test;
    Program.BuildScene("InitTestScene");
  }

  [OneTimeTearDown]
  public void StopApp() {
    Engine.Reset();
    Directory.Delete(_dataPath, true);
  }
}
}
