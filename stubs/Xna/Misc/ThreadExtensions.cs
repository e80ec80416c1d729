// Stand-in for the XNA 3.1 Xbox 360 Thread.SetProcessorAffinity: picks a hardware thread there; does nothing here.

namespace System.Threading
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
