/*
 * Option sets for detection mode, key check outcome and permission state.
 */
namespace App.Sorting
{
    internal enum DetectionMode
    {
        AutoDetect,
        Beams,
        Walls
    }

    public enum KeyValidationResult
    {
        Success,
        EmptyKey,
        InvalidFormat,
        HardwareMismatch,
        InvalidSignature
    }

    internal enum PermissionState
    {
        /// <summary>
        /// Disallow is value zero, so an unset permission denies.
        /// </summary>
        Disallow,
        Allow
    }
}
