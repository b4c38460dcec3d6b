namespace Nordalix.TemplateManager.Addin
{
    using System.Windows;
    using System.Windows.Threading;


    public static class Threading
    {
        /// <summary>
        /// Runs a nested dispatcher loop until the queued callback at the given priority ends the
        /// frame. All queued work of higher priority runs first, e.g. Background lets pending
        /// layout and render finish.
        /// </summary>
        internal static void WaitForPriority(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation oper =
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    priority, new DispatcherOperationCallback(ExitFrameOperation), frame);
            // Returns once ExitFrameOperation sets Continue to false.
            Dispatcher.PushFrame(frame);
            // If the frame is terminated explicitly, the operation may not have
            // finished, so we should abort it for safety
            if (oper.Status != DispatcherOperationStatus.Completed)
                oper.Abort();
        }

        private static object ExitFrameOperation(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }
    }
}
