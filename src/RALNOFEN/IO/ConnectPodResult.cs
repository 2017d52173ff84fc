namespace RALNOFEN.IO
{
    public class ConnectPodResult
    {
        public ConnectPodStatus status;

        /// <summary>The serial port of the connected pod; null unless status is Success.</summary>
        public string comPort;

        public ConnectPodResult(ConnectPodStatus status, string comPort = null)
        {
            this.status = status;
            this.comPort = comPort;
        }
    }
}
