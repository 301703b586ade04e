using System;
using System.Linq;

namespace BravoNo {
    public static class Headless {
        // Started without graphics, as a server or a test run is (Unity's -batchmode / -nographics).
        public static bool IsHeadless() {
            return Environment.GetCommandLineArgs().Any(arg => arg == "-batchmode" || arg == "-nographics");
        }
    }
}
