/* 
* Provides a mode for the messenger to use to decide whether or not to require a listener when sending messages.
*/
public enum MessengerMode
{
    /// <summary>
    /// Zero, so a default-initialised mode does not require a listener.
    /// </summary>
    DONT_REQUIRE_LISTENER = 0x00,
    REQUIRE_LISTENER = 0x01,
}
