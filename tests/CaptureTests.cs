/*
 * Checks that a capture-capabilities response wrapped from a native pointer is freed exactly once,
 * by reading VideoManager.ResponsesFreed before and after. Describe is driven with a succeeding
 * and a failing status, and a response block built by hand covers the zero pointer, a failing
 * status and a repeated Dispose.
 */
using System;
using System.Runtime.InteropServices;
using GooglePlayGames.Native.Cwrapper;
using GooglePlayGames.Native.PInvoke;
using Xunit;

namespace Tests
{
    public class CaptureTests
    {
        [Fact]
        public void ExampleWrapsAResponseAndFreesItOnce()
        {
            // The counter is cumulative across tests, so each check compares against a snapshot
            // taken just before it.
            int freed = VideoManager.ResponsesFreed;
            Assert.Equal("status 1, succeeded True, capabilities present", Example.CaptureExample.Describe(1, true));
            Assert.Equal(freed + 1, VideoManager.ResponsesFreed);
        }

        [Fact]
        public void ErrorsNoCapabilitiesZeroPointerAndSecondDispose()
        {
            Assert.Null(GetCaptureCapabilitiesResponse.FromPointer(IntPtr.Zero));
            Assert.Equal("status -5, succeeded False, capabilities none", Example.CaptureExample.Describe(-5, false));

            // Sixteen bytes hold a 32-bit status of 0 at offset 0 and a null data pointer at
            // offset IntPtr.Size, which fits with both 4- and 8-byte pointers.
            IntPtr block = Marshal.AllocHGlobal(16);
            Marshal.WriteInt32(block, 0);
            Marshal.WriteIntPtr(block, IntPtr.Size, IntPtr.Zero);
            var response = GetCaptureCapabilitiesResponse.FromPointer(block);
            Assert.False(response.RequestSucceeded());
            Assert.Null(response.GetData());
            int freed = VideoManager.ResponsesFreed;
            response.Dispose();
            // The second Dispose must not free again, so the counter rises by one across both
            // calls.
            response.Dispose();
            Assert.Equal(freed + 1, VideoManager.ResponsesFreed);
        }
    }
}
