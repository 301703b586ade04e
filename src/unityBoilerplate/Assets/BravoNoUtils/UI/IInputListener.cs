namespace BravoNo.UI
{
    // A behaviour that reads keyboard input; UICamera enables and disables these with the UI.
    public interface IInputListener
    {
    }
}
