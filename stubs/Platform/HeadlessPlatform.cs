// Stand-in for a phone's Xamarin.Forms platform (what Forms.Init does on Android), without any screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessForms
{
    /// <summary>
    /// Sets Xamarin.Forms up to run without a phone: platform services on a <see cref="MainLoop"/>,
    /// device info of a 360x640 screen, system resources, and alerts/action sheets turned into <see cref="Prompt"/>s.
    /// </summary>
    public static class HeadlessPlatform
    {
        static readonly List<Prompt> _prompts = new List<Prompt>();
        static readonly object _subscriber = new object();

        public static MainLoop Loop { get; private set; }

        /// <summary>The first alert, action sheet or question still waiting for an answer, or null.</summary>
        public static Prompt WaitingPrompt
        {
            get
            {
                lock (_prompts)
                {
                    _prompts.RemoveAll(p => p.IsAnswered);
                    return _prompts.FirstOrDefault();
                }
            }
        }

        /// <summary>Where "open &lt;uri&gt;" and other platform messages are written when no TextScreen runs.</summary>
        public static TextWriter Output => TextScreen.Current?.Output ?? Console.Out;

        /// <summary>Sets the platform up once; later calls do nothing.</summary>
        public static void Init()
        {
            lock (_subscriber)
            {
                if (Loop == null)
                    InitOnce();
            }
        }

        static void InitOnce()
        {
            Loop = new MainLoop();
            Loop.IsWaitingForAnswer = () => WaitingPrompt != null;
            Loop.Idle = EnableApplication;
            // An event listener stays registered with the runtime until it is disposed.
            new HttpTracker(Loop);
            Device.PlatformServices = new PlatformServices(Loop);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, "Xamarin.SendAlert", (page, args) => AddPrompt(Prompt.ForAlert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, "Xamarin.ShowActionSheet", (page, args) => AddPrompt(Prompt.ForActionSheet(args)));
        }

        /// <summary>Shows a question; the next answer given (TextScreen input or Invoke's answers) completes the task.</summary>
        public static Task<string> AskAsync(string question, bool secret = false)
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            AddPrompt(Prompt.ForQuestion(question, secret, result));
            return result.Task;
        }

        /// <summary>
        /// Runs work on the main loop, pumping until it completes, and rethrows its exception.
        /// Prompts that come up meanwhile are answered with answers in order; one more prompt than answers throws.
        /// An exception escaping a posted callback (e.g. an async void method) is rethrown too.
        /// </summary>
        public static void Invoke(Func<Task> work, params string[] answers)
        {
            Invoke<object>(async () =>
            {
                await work();
                return null;
            }, answers);
        }

        public static T Invoke<T>(Func<Task<T>> work, params string[] answers)
        {
            Init();
            var result = default(T);
            var task = Loop.Run(async () => result = await work());
            var next = 0;
            Loop.TakeErrors();
            while (true)
            {
                Loop.Pump(() => task.IsCompleted, TimeSpan.MaxValue);
                var errors = Loop.TakeErrors();
                if (errors.Count > 0)
                    ExceptionDispatchInfo.Capture(errors[0]).Throw();
                var prompt = WaitingPrompt;
                if (task.IsCompleted)
                    break;
                if (prompt == null)
                    throw new InvalidOperationException("The application quit.");
                if (next >= answers.Length)
                    throw new InvalidOperationException("No answer for: " + prompt.Text);
                prompt.Answer(answers[next++]);
            }
            if (task.IsFaulted)
                ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
            if (task.IsCanceled)
                throw new TaskCanceledException(task);
            return result;
        }

        public static void Invoke(Action action, params string[] answers)
        {
            Invoke(() =>
            {
                action();
                return Task.CompletedTask;
            }, answers);
        }

        /// <summary>
        /// Does what creating renderers does on a phone: marks the shown pages' elements platform-enabled
        /// (a page sends its alerts only then). Returns true when some element was new.
        /// </summary>
        static bool EnableApplication()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return false;
            var changed = Enable(main);
            foreach (var modal in main.Navigation.ModalStack)
                changed |= Enable(modal);
            return changed;
        }

        /// <summary>Marks the element and its logical descendants platform-enabled; true when one was not.</summary>
        public static bool Enable(Element element)
        {
            var changed = false;
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                changed = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                changed |= Enable(child);
            return changed;
        }

        static void AddPrompt(Prompt prompt)
        {
            lock (_prompts)
                _prompts.Add(prompt);
            Loop.BeginInvoke(() => { });
        }
    }
}
