// An object that the entity pool reuses: told when it goes back to the pool and when it comes out.
public interface IPoolable
{
	// Lower priorities are told first
	int PoolPriority { get; }

	void OnPool();

	void OnUnpooled();
}
