namespace Zeus.Logic.Items
{
    public class AutoWorkerError
    {
        public bool IsError { get; set; } = false;
        public bool FatalError { get; set; } = false;
        public string ErrorMsg { get; set; } = string.Empty;
    }
}
