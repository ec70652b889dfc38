using System;
using System.Runtime.InteropServices;
using GooglePlayGames.Native.PInvoke;

namespace Example
{
    /// <summary> One short call of the capture-capabilities wrapper: a native response block as the SDK hands it over
    /// (status, then the capabilities pointer), wrapped, read and disposed. </summary>
    public static class CaptureExample
    {
        public static int Run(string[] args)
        {
            int status = args.Length > 1 ? int.Parse(args[1]) : 1;
            bool withCapabilities = !(args.Length > 2 && args[2] == "none");
            Console.WriteLine(Describe(status, withCapabilities));
            return 0;
        }

        public static string Describe(int status, bool withCapabilities)
        {
            IntPtr capabilities = withCapabilities ? Marshal.AllocHGlobal(16) : IntPtr.Zero;
            IntPtr block = Marshal.AllocHGlobal(8 + IntPtr.Size);
            Marshal.WriteInt32(block, status);
            Marshal.WriteIntPtr(block, IntPtr.Size, capabilities);
            using (var response = GetCaptureCapabilitiesResponse.FromPointer(block))
            {
                var data = response.GetData();
                var text = "status " + response.GetStatus() + ", succeeded " + response.RequestSucceeded() + ", capabilities " + (data == null ? "none" : "present");
                if (withCapabilities) Marshal.FreeHGlobal(capabilities);
                return text;
            }
        }
    }
}
