// Stand-in for Microsoft.Maui.Controls' pages, navigation, windows and the application:
// navigation keeps a stack, the visible page gets Appearing/Disappearing, and alerts, prompts
// and action sheets wait for the host's answer (see Dialog).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public interface IActivationState
    {
        IMauiContext Context { get; }
    }
}

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page?> PopAsync();
        Task<Page?> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page?> PopModalAsync();
        Task<Page?> PopModalAsync(bool animated);
        void RemovePage(Page page);
        void InsertPageBefore(Page page, Page before);
    }

    /// <summary>Navigation of a page: its NavigationPage's stack and its window's modal stack.</summary>
    internal sealed class Navigation : INavigation
    {
        internal static readonly Navigation Detached = new(null, null);
        private readonly NavigationPage? _nav;
        private readonly Page? _page;
        internal Navigation(NavigationPage? nav, Page? page) { _nav = nav; _page = page; }

        private Window? Window => (_nav as Page ?? _page)?.Window;
        private NavigationPage Nav => _nav ?? throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => _nav?.Stack.ToList() ?? (_page == null ? new List<Page>() : new List<Page> { _page });
        public IReadOnlyList<Page> ModalStack => Window?.Modals.ToList() ?? new List<Page>();
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) { Nav.Push(page); return Task.CompletedTask; }
        public Task<Page?> PopAsync() => PopAsync(true);
        public Task<Page?> PopAsync(bool animated) => Task.FromResult(Nav.Pop());
        public Task PopToRootAsync() => PopToRootAsync(true);
        /// <summary>
        /// Pages are popped one at a time, so each page between the top and the root becomes
        /// visible in turn and gets Appearing and Disappearing. MAUI removes them without showing
        /// them.
        /// </summary>
        public Task PopToRootAsync(bool animated) { while (Nav.Stack.Count > 1) Nav.Pop(); return Task.CompletedTask; }
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) { (Window ?? throw new InvalidOperationException("No window.")).PushModal(page); return Task.CompletedTask; }
        public Task<Page?> PopModalAsync() => PopModalAsync(true);
        public Task<Page?> PopModalAsync(bool animated) => Task.FromResult(Window?.PopModal());
        public void RemovePage(Page page) => Nav.Remove(page);
        public void InsertPageBefore(Page page, Page before) => Nav.Insert(page, before);
    }

    public class Page : VisualElement
    {
        internal INavigation? NavigationProxy;
        internal Window? OwnerWindow;
        private bool _appeared;

        public string? Title { get; set; }
        public ImageSource? IconImageSource { get; set; }
        public ImageSource? BackgroundImageSource { get; set; }
        public Thickness Padding { get; set; }
        public bool IsBusy { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
        public event EventHandler? Appearing;
        public event EventHandler? Disappearing;

        public Window? Window
        {
            get
            {
                for (Element? e = this; e != null; e = e.Parent)
                    if (e is Page p && p.OwnerWindow != null) return p.OwnerWindow;
                return null;
            }
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }

        /// <summary>What the device's back button does; false when the page keeps it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            var w = Window;
            if (w != null) Layout(new Rect(0, 0, w.Width, w.Height));
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            OnNavigatedTo(new NavigatedToEventArgs());
        }

        internal void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public Task DisplayAlert(string title, string message, string cancel) => Dialog.Show(Dialog.DialogKind.Alert, title, message, null, cancel, null, Array.Empty<string>());
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            (bool)(await Dialog.Show(Dialog.DialogKind.Confirm, title, message, accept, cancel, null, Array.Empty<string>()))!;
        public Task DisplayAlertAsync(string title, string message, string cancel) => DisplayAlert(title, message, cancel);
        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel) => DisplayAlert(title, message, accept, cancel);

        /// <summary>
        /// maxLength and keyboard are accepted but not passed on, so the length of the answer is
        /// not limited. MAUI caps input at maxLength and shows the given keyboard.
        /// </summary>
        public async Task<string?> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string? placeholder = null,
            int maxLength = -1, Keyboard? keyboard = null, string initialValue = "") =>
            (string?)await Dialog.Show(Dialog.DialogKind.Prompt, title, message, accept, cancel, null, Array.Empty<string>(), placeholder, initialValue);

        public async Task<string> DisplayActionSheet(string title, string? cancel, string? destruction, params string[] buttons) =>
            (string)(await Dialog.Show(Dialog.DialogKind.ActionSheet, title, null, null, cancel, destruction, buttons))!;
        public Task<string> DisplayActionSheetAsync(string title, string? cancel, string? destruction, params string[] buttons) => DisplayActionSheet(title, cancel, destruction, buttons);
    }

    public class NavigatedToEventArgs : EventArgs { }

    public class ToolbarItem : Element
    {
        public string? Text { get; set; }
        /// <summary>
        /// No member of this stub raises Clicked. In MAUI, a press on the item in the toolbar does.
        /// </summary>
        public event EventHandler? Clicked;
    }

    public class ContentPage : Page
    {
        private View? _content;
        public View? Content { get => _content; set { _content = value; Adopt(value); } }
        internal override IEnumerable<Element> LogicalChildren => _content == null ? Array.Empty<Element>() : new Element[] { _content };
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        internal readonly List<Page> Stack = new();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Color? BarBackgroundColor { get; set; }
        public Color? BarTextColor { get; set; }
        public Page? CurrentPage => Stack.LastOrDefault();
        public Page? RootPage => Stack.FirstOrDefault();

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty)!;
        public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);

        internal void Push(Page page)
        {
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            Stack.Add(page);
            page.Parent = this;
            page.NavigationProxy = new Navigation(this, page);
            Window?.UpdateVisiblePage();
        }

        internal Page? Pop()
        {
            if (Stack.Count <= 1) return null;
            var page = Stack[^1];
            Stack.RemoveAt(Stack.Count - 1);
            Window?.UpdateVisiblePage();
            page.Parent = null;
            return page;
        }

        internal void Remove(Page page)
        {
            if (!Stack.Contains(page)) throw new ArgumentException("Page is not in the navigation stack.");
            Stack.Remove(page);
            Window?.UpdateVisiblePage();
        }

        internal void Insert(Page page, Page before)
        {
            Stack.Insert(Stack.IndexOf(before), page);
            page.Parent = this;
            page.NavigationProxy = new Navigation(this, page);
        }

        internal override IEnumerable<Element> LogicalChildren => Stack;
    }

    public class Window : Element
    {
        private Page? _page;
        private Page? _visible;
        internal readonly List<Page> Modals = new();

        public Window() { }
        public Window(Page page) { Page = page; }

        public string? Title { get; set; }
        public double Width { get; set; } = 1280;
        public double Height { get; set; } = 800;

        public Page? Page
        {
            get => _page;
            set
            {
                if (_page != null) { _page.OwnerWindow = null; }
                _page = value;
                if (value != null)
                {
                    value.OwnerWindow = this;
                    value.Parent = this;
                    value.NavigationProxy ??= new Navigation(value as NavigationPage, value);
                }
                UpdateVisiblePage();
            }
        }

        /// <summary>The page the user sees: the top modal page, or the current page of the window's navigation.</summary>
        public Page? VisiblePage => _visible;

        internal void PushModal(Page page)
        {
            Modals.Add(page);
            page.OwnerWindow = this;
            page.NavigationProxy ??= new Navigation(page as NavigationPage, page);
            UpdateVisiblePage();
        }

        internal Page? PopModal()
        {
            if (Modals.Count == 0) return null;
            var page = Modals[^1];
            Modals.RemoveAt(Modals.Count - 1);
            UpdateVisiblePage();
            page.OwnerWindow = null;
            return page;
        }

        internal void UpdateVisiblePage()
        {
            var top = Modals.LastOrDefault() ?? _page;
            while (top is NavigationPage nav && nav.CurrentPage != null) top = nav.CurrentPage;
            if (ReferenceEquals(top, _visible)) return;
            var old = _visible;
            _visible = top;
            old?.SendDisappearing();
            if (Application.Current?.Windows.Contains(this) == true) top?.SendAppearing();
        }

        internal void Activate() { var v = _visible; _visible = null; UpdateVisiblePage(); if (v == _visible) v?.SendAppearing(); }

        internal override IEnumerable<Element> LogicalChildren => _page == null ? Array.Empty<Element>() : new Element[] { _page };
    }

    public enum AppTheme { Unspecified, Light, Dark }

    public class Application : Element, IApplication
    {
        private readonly List<Window> _windows = new();
        private Page? _mainPage;

        public Application()
        {
            Current = this;
            Dispatching.UiLoop.Reset();
            Dialog.Reset();
        }

        public static Application? Current { get; set; }
        public IReadOnlyList<Window> Windows => _windows;
        public ResourceDictionary Resources { get; set; } = new();
        public AppTheme UserAppTheme { get; set; }
        /// <summary>
        /// This is always Light here, whatever UserAppTheme holds. MAUI returns UserAppTheme when
        /// it is set and the system theme otherwise.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;

        public Page? MainPage
        {
            get => _windows.FirstOrDefault()?.Page ?? _mainPage;
            set { _mainPage = value; if (_windows.Count > 0) _windows[0].Page = value; }
        }

        protected virtual Window CreateWindow(IActivationState? activationState) =>
            new(_mainPage ?? throw new InvalidOperationException("Either set MainPage or override CreateWindow."));

        /// <summary>What the host does at start: creates the app's window and shows its page.</summary>
        public Window OpenWindow()
        {
            var window = CreateWindow(null);
            window.Parent = this;
            _windows.Add(window);
            Dispatching.UiLoop.Current.Dispatch(window.Activate); // the page appears on the UI thread
            return window;
        }
    }
}
