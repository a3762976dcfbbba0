namespace Zeus.Logic.Items
{
    public class AutoWorkerError
    {
        // Volatile, so the message and the fatal flag written before it are seen with it.
        private volatile bool isError = false;

        public bool IsError { get => isError; set => isError = value; }
        public bool FatalError { get; set; } = false;
        public string ErrorMsg { get; set; } = string.Empty;
    }
}
