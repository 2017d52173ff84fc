/*
 * Outcomes of looking for the paired pod; only Success carries a port.
 */
namespace RALNOFEN.IO
{
    public enum ConnectPodStatus
    {
        Success,
        NoPairedPodFound,
        PairedPodServiceError,
        PairedPodCouldNotConnect
    }
}
