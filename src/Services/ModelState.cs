/*
 * Six-value enum; NotDownloaded is 0, so an unset field starts in that state.
 */
namespace BrimeVik.Services;

public enum ModelState
{
    NotDownloaded,
    Downloading,
    Downloaded,
    Loading,
    Ready,
    Failed
}
