using System;

namespace BravoNo {
	public static class Env {
		public enum Type {
			Production,
			Test,
			Development,
		}

		/// The environment named by a scripting define symbol (ENV_PRODUCTION, ENV_TEST, ENV_DEVELOPMENT), or null.
		public static Type? FromDefines() {
#if ENV_PRODUCTION
			return Type.Production;
#elif ENV_TEST
			return Type.Test;
#elif ENV_DEVELOPMENT
			return Type.Development;
#else
			return null;
#endif
		}

		public static Type FromString(string environmentName) {
			return (Type)Enum.Parse(typeof(Type), environmentName, true);
		}

		public static string EnvironmentName(Type environment) {
			return environment.ToString().ToLowerInvariant();
		}
	}
}
