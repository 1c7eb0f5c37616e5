// Stand-in for Xamarin.Forms (not available here): application, pages, navigation, alerts and the dependency service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    #region Application

    public class Application : Element
    {
        Page _mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage { get => _mainPage; set => SetChild(ref _mainPage, value); }

        internal override IEnumerable<Element> VisualChildren => new Element[] { _mainPage };

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();
    }

    #endregion


    #region Pages

    public class Page : VisualElement
    {
        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this, false);
        }

        public string Title { get => Get<string>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public bool IsShown { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing()
        {
            if (IsShown)
            {
                return;
            }
            IsShown = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Nothing is displayed in this stub: the request waits in AlertRequest.Open until Answer
        /// is called, whereas Xamarin.Forms shows a platform dialog.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            return AlertRequest.Show(title, message, null, cancel, null, null, false);
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            string answer = await AlertRequest.Show(title, message, accept, cancel, null, null, false);
            return accept != null && answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return AlertRequest.Show(title, null, null, cancel, destruction, buttons, true);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View _content;

        public View Content { get => _content; set => SetChild(ref _content, value); }

        internal override IEnumerable<Element> VisualChildren => new Element[] { _content };
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public IReadOnlyList<Page> NavigationStack => _stack.ToList();
        public Page RootPage => _stack.FirstOrDefault();
        public Page CurrentPage => _stack.LastOrDefault();

        internal override IEnumerable<Element> VisualChildren => new Element[] { CurrentPage };

        internal override IEnumerable<Element> TreeChildren => _stack.ToList();

        public override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored here and the returned task is already complete, while
        /// Xamarin.Forms animates the push when asked and completes the task afterwards; nor is a
        /// page that already has a parent rejected, as Xamarin.Forms does by throwing.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            CurrentPage?.SendDisappearing();
            Push(page);
            ShowCurrent();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count < 2)
            {
                return Task.FromResult<Page>(null);
            }
            Page page = CurrentPage;
            Remove(page);
            ShowCurrent();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count > 1)
            {
                while (_stack.Count > 1)
                {
                    Remove(CurrentPage);
                }
                ShowCurrent();
            }
            return Task.CompletedTask;
        }

        void Push(Page page)
        {
            _stack.Add(page);
            AddChild(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        void Remove(Page page)
        {
            page.SendDisappearing();
            _stack.Remove(page);
            RemoveChild(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        void ShowCurrent()
        {
            if (IsShown)
            {
                CurrentPage.SendAppearing();
            }
        }
    }

    #endregion


    #region Dependency service

    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (_registrations)
            {
                _registrations[typeof(T)] = typeof(TImpl);
            }
        }

        /// <summary>
        /// Only types passed to Register are found in this stub; Xamarin.Forms also discovers
        /// implementations named by [assembly: Dependency] attributes.
        /// </summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(typeof(T), out Type impl))
                {
                    impl = _registrations.Values.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
                }
                if (impl == null)
                {
                    return null;
                }
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                {
                    return (T)Activator.CreateInstance(impl);
                }
                if (!_instances.TryGetValue(impl, out object instance))
                {
                    _instances[impl] = instance = Activator.CreateInstance(impl);
                }
                return (T)instance;
            }
        }
    }

    #endregion
}

namespace Xamarin.Forms.Internals
{
    public class AlertRequest
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>();
        SynchronizationContext _context;

        public static List<AlertRequest> Open { get; } = new List<AlertRequest>();

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Accept { get; private set; }
        public string Cancel { get; private set; }
        public string Destruction { get; private set; }
        public string[] Buttons { get; private set; }
        public bool IsActionSheet { get; private set; }

        internal static Task<string> Show(string title, string message, string accept, string cancel, string destruction, string[] buttons, bool isActionSheet)
        {
            var request = new AlertRequest
            {
                Title = title,
                Message = message,
                Accept = accept,
                Cancel = cancel,
                Destruction = destruction,
                Buttons = buttons ?? new string[0],
                IsActionSheet = isActionSheet,
                _context = SynchronizationContext.Current
            };
            lock (Open)
            {
                Open.Add(request);
            }
            return request._answer.Task;
        }

        public void Answer(string choice)
        {
            lock (Open)
            {
                Open.Remove(this);
            }
            // Completes as on the main thread (the platform answers there), so awaits continue right away.
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                _answer.TrySetResult(IsActionSheet && choice == Cancel ? null : choice);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }
    }
}
