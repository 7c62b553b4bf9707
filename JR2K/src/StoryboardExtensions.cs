/*
 * Wraps Storyboard.Begin in a Task that completes when the storyboard raises Completed, so callers
 * can await an animation.
 */
using System;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace ACR.JR2K  
{
    /// <summary>
    /// These extensions allow awaiting the completion of a storyboard. Really useful for flipping pages, etc.
    /// </summary>
    public static class StoryboardExtensions
    {
         public static Task BeginAsync(this Storyboard storyboard)
        {
            var tcs = new TaskCompletionSource<bool>();

            // A null storyboard gives an already-faulted task instead of throwing at the call.
            if (storyboard == null)
                tcs.SetException(new ArgumentNullException());
            else
            {
                EventHandler onComplete = null; 
                onComplete = (s, e) =>
                {
                    // The handler removes itself first, so the task is set only once even if the
                    // storyboard is started again later.
                    storyboard.Completed -= onComplete;
                    tcs.SetResult(true);
                };
                // The handler is attached before Begin so it is already in place when Completed
                // fires.
                storyboard.Completed += onComplete;
                storyboard.Begin();
            }
            return tcs.Task;
        }
    }
}
