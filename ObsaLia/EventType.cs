/*
 * Kinds of input event: ink, OK button, cancel button, and FP.
 */
namespace ObsaLia
{
    public enum EventType
    {
        INK,
        BUTTON_OK,
        BUTTON_CANCEL,
        FP,
    };
}
