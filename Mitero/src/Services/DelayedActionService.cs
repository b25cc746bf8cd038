/*
 * Defers actions so they run later, when a message carrying their id comes back through the
 * message channel. ExecuteAsync and ExecuteWithContextAsync wrap the caller's delegate in a record
 * holding a TaskCompletionSource, and EnqueueAction stores it under a random id and sends that id
 * through IOutlookMessaging. HandleSendMessage later receives the id, removes the record and runs
 * it, which completes or faults the task the caller awaits. The context variant first looks up the
 * mail item in the active Outlook window and passes it to the delegate.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Mitero.Extensions;
using Mitero.Helpers;

namespace Mitero.Services
{
    public class DelayedActionService : IDelayedActionService
    {
        private const string LogPrefix = "[DelayedActionService]";
        const int WM_DELEGATEMIN = 20000;
        const int WM_DELEGATEMAX = 30000;
        /// <summary>
        /// Shared by all instances; every use goes through randomLock.
        /// </summary>
        private static Random random = new Random((int)DateTime.Now.Ticks);
        private static readonly object randomLock = new object();

        private readonly IOutlookMessaging outlookMessaging;
        private ConcurrentDictionary<int, DelayedActionBase> delayedActions = new ConcurrentDictionary<int, DelayedActionBase>();

        public DelayedActionService(IOutlookMessaging outlookMessaging)
        {
            this.outlookMessaging = outlookMessaging;
        }

        public Task ExecuteAsync(Action action)
        {
            return EnqueueAction(new DelayedAction(action));
        }

        public Task ExecuteWithContextAsync(OutlookWindowType windowType, Action<MailItem> action)
        {
            return EnqueueAction(new DelayedActionWithContext(action, windowType));
        }

        private Task EnqueueAction(DelayedActionBase action)
        {
            int id;
            bool added;

            // The lock makes the uniqueness check in GetRandomId and the TryAdd one step and
            // serializes access to the shared Random.
            lock (randomLock)
            {
                id = GetRandomId();
                added = delayedActions.TryAdd(id, action);
            }

            if (added)
            {
                // The id is sent only after the record is stored, so HandleSendMessage can find
                // it.
                outlookMessaging.SendMessage(id);
                return action.TaskCompletionSource.Task;
            }

            throw new Exception($"{LogPrefix} Unable to enqueue delayed action.");
        }

        private int GetRandomId()
        {
            // Up to ten draws; if every drawn id is already pending, enqueueing fails with an
            // exception.
            var maxAttempts = 10;

            while (maxAttempts > 0)
            {
                // The upper bound is exclusive, so ids fall in 20000..29999.
                var id = random.Next(WM_DELEGATEMIN, WM_DELEGATEMAX);

                if (delayedActions.ContainsKey(id))
                {
                    maxAttempts--;
                    continue;
                }
                
                return id;
            }
            
            throw new Exception($"{LogPrefix} Unable to generate unique random key for delayed action.");
        }

        internal void HandleSendMessage(int id)
        {
            // Ids outside the range are ignored without logging; 30000 itself passes this check
            // although it is never generated.
            if (id < WM_DELEGATEMIN || id > WM_DELEGATEMAX)
            {
                return;
            }

            // TryRemove means each action runs at most once; a repeated id finds nothing and is
            // logged as an error.
            if (delayedActions.TryRemove(id, out var action))
            {
                action?.Execute();
            }
            else
            {
                Mitero.Helpers.LoggingHelper.LoggingService.Error($"{LogPrefix} Unable to find delayed action for id={id}.");
            }
        }

        private abstract class DelayedActionBase
        {
            /// <summary>
            /// Completed by Execute; this is the task returned to callers of EnqueueAction.
            /// </summary>
            public TaskCompletionSource<bool> TaskCompletionSource { get; }

            public DelayedActionBase()
            {
                TaskCompletionSource = new TaskCompletionSource<bool>();
            }
            
            public abstract void Execute();
        }

        private class DelayedAction : DelayedActionBase
        {
            private readonly Action action;

            public DelayedAction(Action action)
            {
                this.action = action;
            }
            
            public override void Execute()
            {
                try
                {
                    action.Invoke();
                    TaskCompletionSource.SetResult(true);
                }
                catch (Exception e)
                {
                    // Failures reach the awaiting caller through the task, wrapped in an outer
                    // exception.
                    TaskCompletionSource.SetException(new Exception("Error executing delayed action.", e));
                }
            }
        }

        private class DelayedActionWithContext : DelayedActionBase
        {
            private readonly Action<MailItem> action;
            private readonly OutlookWindowType windowType;

            public DelayedActionWithContext(Action<MailItem> action, OutlookWindowType windowType)
            {
                this.action = action;
                this.windowType = windowType;
            }
            
            public override void Execute()
            {
                Explorer explorer = null;
                Inspector inspector = null;
                MailItem item = null;

                try
                {
                    // For an explorer the item is its active inline response; any other window
                    // type reads the active inspector's current item, and a non-mail item becomes
                    // null through the cast.
                    if (windowType == OutlookWindowType.Explorer)
                    {
                        explorer = ServiceLocator.Current.GetInstance<Application>().ActiveExplorer();
                        item = explorer?.ActiveInlineResponse();
                    }
                    else
                    {
                        inspector = ServiceLocator.Current.GetInstance<Application>().ActiveInspector();
                        item = inspector?.CurrentItem as MailItem;
                    }
                    
                    // With no item the action is skipped and the task faults; the finally block
                    // still runs.
                    if (item == null)
                    {
                        TaskCompletionSource.SetException(new Exception($"Unable to execute delayed action: MailItem is null for active {windowType.ToString()}"));
                        return;
                    }

                    action.Invoke(item);
                    TaskCompletionSource.SetResult(true);
                }
                catch (Exception e)
                {
                    TaskCompletionSource.SetException(new Exception("Error executing delayed action with context.", e));
                }
                finally
                {
                    // Releases whichever COM objects were obtained, on success, early return or
                    // exception.
                    ComObjectHelper.Release(explorer, inspector, item);
                }
            }
        }
    }
}
