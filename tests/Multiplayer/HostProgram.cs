using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace KR2.Tests.Multiplayer
{
	// Another player's game: the host program (built beside the tests) running a scene in its own process, in the Test
	// environment. Its output lines are kept; each line written to it is a user action.
	public sealed class HostProgram
	{
		readonly Process _process;
		readonly List<string> _output = new List<string>();

		public HostProgram(string sceneName)
		{
			// Each host process gets its own data folder, so it never reads or writes this
			// process's files or another host's.
			var data = Path.Combine(Path.GetTempPath(), "KR2Tests", "host-" + Guid.NewGuid().ToString("N"));
			var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" {sceneName} --env test --data \"{data}\"")
			{ RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
			_process = Process.Start(info);
			// Lines arrive on a reader thread, so the list is locked here and in Printed. A null
			// Data marks the end of the stream and is not kept.
			_process.OutputDataReceived += (sender, line) => { lock (_output) if (line.Data != null) _output.Add(line.Data); };
			_process.BeginOutputReadLine();
		}

		public bool Printed(string text)
		{
			lock (_output)
				return _output.Exists(line => line.Contains(text));
		}

		public void Do(string action) => _process.StandardInput.WriteLine(action);

		public void Stop()
		{
			// Kill(true) ends the host's whole process tree.
			if (!_process.HasExited)
				_process.Kill(true);
		}
	}
}
