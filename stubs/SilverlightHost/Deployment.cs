// Stand-in for the Silverlight plug-in host's Deployment.Current.Dispatcher, which WPF lacks:
// work is queued onto one thread, never run inline. Where the WPF dispatcher's synchronization
// context is current when the dispatcher is first used, work goes there; else (another context, as
// a test runner's, or none) onto one worker thread of the dispatcher's own.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public sealed class Deployment
    {
        private static readonly Lazy<Deployment> _current = new Lazy<Deployment>(() => new Deployment());

        private Deployment()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            bool wpf = context != null && context.GetType().FullName == "System.Windows.Threading.DispatcherSynchronizationContext";
            Dispatcher = new HostDispatcher(wpf ? context : null);
        }

        public static Deployment Current
        {
            get { return _current.Value; }
        }

        public HostDispatcher Dispatcher { get; private set; }
    }

    public sealed class HostDispatcher
    {
        private readonly SynchronizationContext _context;
        private readonly BlockingCollection<Action> _queue;

        internal HostDispatcher(SynchronizationContext context)
        {
            _context = context;
            if (_context == null)
            {
                _queue = new BlockingCollection<Action>();
                Thread worker = new Thread(Run) { IsBackground = true, Name = "Deployment.Dispatcher" };
                worker.Start();
            }
        }

        public void BeginInvoke(Action a)
        {
            if (_context != null)
            {
                _context.Post(state => a(), null);
            }
            else
            {
                _queue.Add(a);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        private void Run()
        {
            foreach (Action a in _queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    // The plug-in host reports a failed work item and goes on with the next.
                    System.Diagnostics.Trace.WriteLine("Dispatcher: unhandled exception: " + e);
                }
            }
        }
    }
}
