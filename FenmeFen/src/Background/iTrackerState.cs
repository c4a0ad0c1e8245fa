/*
 * Declares the tracker states as an enum.
 */
namespace FenmeFen.Background
{
    public enum iTrackerState
    {
        /// <summary>
        /// OFF is zero, so a default value reads as OFF, not NOT_INITIALIZED.
        /// </summary>
        NOT_INITIALIZED = 9, OFF = 0, AUTO = 1, CLICK = 2
    }
}
