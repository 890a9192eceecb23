/*
 * Turns the shown page and its popups into numbered text lines, one per visible leaf control,
 * which Control maps back to views until the next Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// The phone's display as text: every visible control of the shown page and popups, numbered
    /// so that the user can touch it by number.
    /// </summary>
    sealed class Screen
    {
        readonly List<View> _controls = new List<View>();
        readonly Dictionary<object, View> _itemViews = new Dictionary<object, View>();
        StringBuilder _text;

        public string Render(Page page, IEnumerable<PopupPage> popups)
        {
            _controls.Clear();
            _text = new StringBuilder();
            Walk(page);
            foreach (var popup in popups)
            {
                MakeShown(popup);
                Walk(popup);
            }
            return _text.ToString();
        }

        public View Control(int number) =>
            number >= 1 && number <= _controls.Count ? _controls[number - 1] : null;

        /// <summary>
        /// What a renderer does for each element it shows: marks it as having a native view.
        /// </summary>
        public static void MakeShown(Element element)
        {
            // Only the flag is set; unlike a Xamarin.Forms renderer, no native view is created
            // behind the element.
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                MakeShown(child);
        }

        void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            if ((element is ContentView || element is Page) && element.GetType().Namespace?.StartsWith("Xamarin.Forms") != true)
                _text.AppendLine((element is PopupPage ? "== popup " : element is Page ? "== " : "-- ") + element.GetType().Name);

            switch (element)
            {
                case Label _:
                case Button _:
                case ImageButton _:
                case Image _:
                case Switch _:
                case Slider _:
                case WebView _:
                case SKCanvasView _:
                    Show((View)element);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Show(indicator);
                    return;
                case CollectionView list:
                    // Builds a row for every item at once, where Xamarin.Forms' CollectionView
                    // creates rows only for the items on screen.
                    foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                        Walk(ItemView(list, item));
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        /// <summary>
        /// A list row, made from the list's item template once for each item, as a renderer does.
        /// </summary>
        View ItemView(CollectionView list, object item)
        {
            // Rows are cached by item and never dropped or recycled, so an item equal by Equals to
            // one seen before gets that same row again.
            if (!_itemViews.TryGetValue(item, out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = list;
                MakeShown(view);
                _itemViews[item] = view;
            }
            return view;
        }

        void Show(View view)
        {
            _controls.Add(view);
            var line = new StringBuilder();
            line.Append(_controls.Count.ToString().PadLeft(3)).Append(' ').Append(view.GetType().Name);
            if (!string.IsNullOrEmpty(view.StyleId) && view.StyleId != view.GetType().FullName)
                line.Append(" #").Append(view.StyleId);

            switch (view)
            {
                case Label label:
                    line.Append(" \"").Append(label.Text).Append('"');
                    break;
                case Button button:
                    line.Append(" \"").Append(button.Text).Append('"');
                    if (button.BackgroundColor.A > 0)
                        line.Append(" color=#").Append(((int)(button.BackgroundColor.R * 255)).ToString("X2"))
                            .Append(((int)(button.BackgroundColor.G * 255)).ToString("X2")).Append(((int)(button.BackgroundColor.B * 255)).ToString("X2"));
                    Actions(line, view.BindingContext, button.Command, Handlers(button, typeof(Button), nameof(Button.Clicked)));
                    break;
                case ImageButton imageButton:
                    line.Append(' ').Append(File(imageButton.Source));
                    Actions(line, view.BindingContext, imageButton.Command, Handlers(imageButton, typeof(ImageButton), nameof(ImageButton.Clicked)));
                    break;
                case Image image:
                    line.Append(' ').Append(File(image.Source));
                    break;
                case Switch toggle:
                    line.Append(toggle.IsToggled ? " on" : " off");
                    break;
                case Slider slider:
                    line.Append(" value=").Append(Math.Round(slider.Value, 2)).Append(" (").Append(slider.Minimum).Append("..").Append(slider.Maximum).Append(')');
                    break;
                case WebView web:
                    line.Append(' ').Append((web.Source as UrlWebViewSource)?.Url);
                    break;
                case SKCanvasView canvas:
                    line.Append(canvas.Picture == null ? " not drawn" : $" drawn {canvas.Picture.Width}x{canvas.Picture.Height}, {Painted(canvas)} pixels painted");
                    break;
            }

            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                Actions(line, view.BindingContext, tap.Command, Handlers(tap, typeof(TapGestureRecognizer), nameof(TapGestureRecognizer.Tapped)));
            if (view.Rotation != 0)
                line.Append(" rotation=").Append(Math.Round(view.Rotation, 2));
            if (!view.IsEnabled)
                line.Append(" (disabled)");
            _text.AppendLine(line.ToString());
        }

        static int Painted(SKCanvasView canvas) => canvas.Picture.Pixels.Count(p => p.Alpha != 0);

        static string File(ImageSource source)
        {
            string file = (source as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file))
                return "(no image)";
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return file.StartsWith(home + "/") ? "~" + file.Substring(home.Length) : file;
        }

        /// <summary>
        /// Names what a touch does: the bound command's name on the view model, or the handlers'.
        /// </summary>
        static void Actions(StringBuilder line, object owner, ICommand command, IEnumerable<string> handlers)
        {
            var names = handlers.ToList();
            if (command != null)
                names.Insert(0, owner?.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 0
                    && typeof(ICommand).IsAssignableFrom(p.PropertyType) && ReferenceEquals(p.GetValue(owner), command))?.Name ?? "command");
            if (names.Count > 0)
                line.Append(" [").Append(string.Join(", ", names)).Append(']');
        }

        static IEnumerable<string> Handlers(object target, Type declaring, string eventName)
        {
            var field = declaring.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            return (field?.GetValue(target) as Delegate)?.GetInvocationList().Select(d => d.Method.Name) ?? Enumerable.Empty<string>();
        }
    }
}
