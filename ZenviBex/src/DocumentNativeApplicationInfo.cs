namespace ZenviBex
{
    /// <summary>
    /// One program PrintThread tries for a job: the program and its arguments, how many times it is
    /// started, whether its ".out" answer is awaited, and for how long (milliseconds).
    /// </summary>
    public struct DocumentNativeApplicationInfo
    {
        public string Application;
        public string CommandLine;
        public int Copies;
        public bool WaitForResponse;
        public int Timeout;
    }
}
