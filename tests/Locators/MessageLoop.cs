using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Tests.Locators
{
    /// <summary>
    /// The message queue of the program's UI thread, which also pumps the locator: the wcl stand-in posts
    /// its unasked data here, and Run hands it over on the pumping thread.
    /// </summary>
    internal class MessageLoop : SynchronizationContext
    {
        private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> queue = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue(Tuple.Create(d, state));
        }

        public void Run()
        {
            Tuple<SendOrPostCallback, object> message;
            while (queue.TryDequeue(out message)) message.Item1(message.Item2);
        }
    }
}
