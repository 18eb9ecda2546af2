//The legacy car HUD, replaced with the new UI class.
public class IRDSCarGUI
{
    public enum DigitalOdometerType
    {
        Digital
    }
}
