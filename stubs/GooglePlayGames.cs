// Stand-in for the Google Play Games native SDK (GooglePlayGames.Native.Cwrapper / .PInvoke): the reference holder
// base and the video-capture response functions, reading a native block that the host writes with Marshal.
using System;
using System.Runtime.InteropServices;

namespace GooglePlayGames.Native.PInvoke
{
    /// <summary>Holds a native pointer and frees it once, through CallDispose.</summary>
    public abstract class BaseReferenceHolder : IDisposable
    {
        private readonly HandleRef selfPointer;
        private bool disposing;
        private bool disposed;

        protected BaseReferenceHolder(IntPtr pointer)
        {
            selfPointer = new HandleRef(this, pointer);
        }

        protected HandleRef SelfPtr()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            return selfPointer;
        }

        protected abstract void CallDispose(HandleRef selfPointer);

        public void Dispose()
        {
            if (disposing || disposed)
            {
                return;
            }
            disposing = true;
            CallDispose(selfPointer);
            disposed = true;
        }
    }

    public class NativeVideoCapabilities : BaseReferenceHolder
    {
        public NativeVideoCapabilities(IntPtr pointer) : base(pointer)
        {
        }

        /// <summary>Nothing to free: the capabilities belong to the response block.</summary>
        protected override void CallDispose(HandleRef selfPointer)
        {
        }

        public static NativeVideoCapabilities FromPointer(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return null;
            }
            return new NativeVideoCapabilities(pointer);
        }
    }
}

namespace GooglePlayGames.Native.Cwrapper
{
    public static class CommonErrorStatus
    {
        /// <summary>Successes above zero, errors below.</summary>
        public enum ResponseStatus
        {
        }
    }

    /// <summary>
    /// Reads a capture-capabilities response block made with Marshal.AllocHGlobal: an int32 status at offset 0,
    /// the capabilities pointer at offset IntPtr.Size.
    /// </summary>
    public static class VideoManager
    {
        /// <summary>How many response blocks were freed.</summary>
        public static int ResponsesFreed;

        public static void VideoManager_GetCaptureCapabilitiesResponse_Dispose(HandleRef self)
        {
            Marshal.FreeHGlobal(self.Handle);
            ResponsesFreed++;
        }

        public static CommonErrorStatus.ResponseStatus VideoManager_GetCaptureCapabilitiesResponse_GetStatus(HandleRef self)
        {
            return (CommonErrorStatus.ResponseStatus)Marshal.ReadInt32(self.Handle);
        }

        public static IntPtr VideoManager_GetCaptureCapabilitiesResponse_GetVideocapabilities(HandleRef self)
        {
            return Marshal.ReadIntPtr(self.Handle, IntPtr.Size);
        }
    }
}
