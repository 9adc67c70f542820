// Stand-in: SharpDX.DXGI 4.0.1, the only version served, has no OutputDuplication.TryAcquireNextFrame. This one hands on to its AcquireNextFrame and returns the failure code rather than throwing it.
namespace SharpDX.DXGI
{
    public static class OutputDuplicationExtensions
    {
        /// <summary>
        /// Returns the failed result, such as the wait timeout when no new frame is ready, with a
        /// null resource.
        /// </summary>
        public static Result TryAcquireNextFrame(this OutputDuplication duplication, int timeoutInMilliseconds,
            out OutputDuplicateFrameInformation frameInfo, out Resource desktopResource)
        {
            try
            {
                duplication.AcquireNextFrame(timeoutInMilliseconds, out frameInfo, out desktopResource);
                return Result.Ok;
            }
            catch (SharpDXException e)
            {
                frameInfo = default;
                desktopResource = null;
                return e.ResultCode;
            }
        }
    }
}
