// Stand-in for Steamworks.NET's Steamworks.Callback<T>: without a Steam client no callback is ever dispatched.
namespace Steamworks
{
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
	}
}
