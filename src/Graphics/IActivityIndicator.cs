/// <summary>
/// Something that shows ongoing work, turned on and off by a pair of calls.
/// </summary>
public interface IActivityIndicator
{
    void StartActivity();
    void StopActivity();
}
