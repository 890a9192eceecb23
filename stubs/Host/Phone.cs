/*
 * Runs the app in a console. Start initialises the platform on the MainLoop, registers the head
 * services, turns alerts and prompts into a stack of Dialogs, and shows each new MainPage.
 * ReadInput posts every typed line to the loop. There Do hands the line to the top dialog when one
 * is open and otherwise to Command, which maps verbs such as tap, slide or back onto controls
 * numbered by Screen. Each action schedules a render 300 milliseconds later, which prints the
 * screen, the top dialog and the closing ">" line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PelreRa;
using PelreRa.Pages;
using Plugin.BLE;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// Starts the app as the Android head does and turns typed lines into the user's actions.
    /// Each line is answered with the screen followed by a line holding only "&gt;".
    /// </summary>
    sealed class Phone
    {
        const int SettleMilliseconds = 300;

        readonly MainLoop _loop;
        readonly Screen _screen = new Screen();
        readonly Stack<Dialog> _dialogs = new Stack<Dialog>();
        App _app;

        public Phone(MainLoop loop)
        {
            _loop = loop;
        }

        public void Start()
        {
            Platform.Init(_loop);
            HeadServices.Register();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
                Ask(new Dialog(alert.Title, alert.Message, alert.Accept, alert.Cancel, false, answer => alert.SetResult(answer != null))));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, prompt) =>
                Ask(new Dialog(prompt.Title, prompt.Message, prompt.Accept, prompt.Cancel, true, prompt.SetResult)));

            _app = new App();
            _app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowPage(_app.MainPage);
            };
            _app.SendStart();
            RenderLater();
        }

        static void ShowPage(Page page)
        {
            Screen.MakeShown(page);
            page.DescendantAdded += (sender, e) => Screen.MakeShown(e.Element);
            page.Layout(new Rectangle(0, 0, 360, 640));
        }

        /// <summary>
        /// Reads the user's lines; each is carried out on the main thread.
        /// </summary>
        public void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                _loop.Post(() => Do(command));
            }
            _loop.Post(() => Environment.Exit(0));
        }

        void Do(string line)
        {
            if (line == "quit")
                Environment.Exit(0);

            if (_dialogs.Count > 0)
                Answer(line);
            else
                Command(line);
            RenderLater();
        }

        void Command(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string verb = words.FirstOrDefault() ?? "";
            string argument = words.Length > 1 ? words[1] : null;
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    Tap(ControlAt(argument));
                    break;
                case "toggle":
                    if (ControlAt(argument) is Switch toggle)
                        ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    else
                        Console.WriteLine("no switch there");
                    break;
                case "slide":
                    if (ControlAt(argument) is Slider slider && words.Length > 2
                        && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        ((ISliderController)slider).SendDragStarted();
                        ((IElementController)slider).SetValueFromRenderer(Slider.ValueProperty, value);
                        ((ISliderController)slider).SendDragCompleted();
                    }
                    else
                        Console.WriteLine("usage: slide N VALUE, N a slider");
                    break;
                case "back":
                    Back();
                    break;
                case "say":
                    if (!AudioRecognizer.Listening)
                        Console.WriteLine("voice: the recognizer is not listening");
                    else if (argument != null)
                        MainPageApp.keyword = argument;
                    break;
                case "bluetooth":
                    Simulator.SetBluetooth(argument == "on");
                    break;
                case "board":
                    Simulator.SetBoardPower(argument == "on");
                    break;
                case "sleep":
                    _app.SendSleep();
                    break;
                case "resume":
                    _app.SendResume();
                    break;
                case "close":
                    var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                    if (popup != null)
                        _ = popup.SendBackgroundClick();
                    break;
                default:
                    Console.WriteLine("commands: tap N, toggle N, slide N VALUE, back, say WORD, bluetooth on|off, board on|off, sleep, resume, close, quit");
                    break;
            }
        }

        View ControlAt(string number)
        {
            View control = int.TryParse(number, out int n) ? _screen.Control(n) : null;
            if (control == null)
                Console.WriteLine("no control " + number);
            return control;
        }

        static void Tap(View control)
        {
            if (control == null)
                return;
            if (!control.IsEnabled || control.InputTransparent)
            {
                Console.WriteLine("the control does not respond");
                return;
            }
            if (control is Button || control is ImageButton)
            {
                ((IButtonController)control).SendClicked();
                return;
            }
            var taps = control.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                Console.WriteLine("nothing happens");
            foreach (var tap in taps)
                tap.SendTapped(control);
        }

        /// <summary>
        /// The back key: it closes an open popup; else the app's handler runs and, when it answers
        /// true, the phone asks whether to leave the app.
        /// </summary>
        async void Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
                await PopupNavigation.Instance.RemovePageAsync(popup);
            else if (await App.CallHardwareBackPressed() == true)
                Ask(new Dialog("Exit", "Close the app?", "Yes", "No", false, answer =>
                {
                    if (answer != null)
                        Environment.Exit(0);
                }));
        }

        /// <summary>
        /// As on Android, the newest dialog is shown over the others and answered first.
        /// </summary>
        void Ask(Dialog dialog)
        {
            _dialogs.Push(dialog);
            Console.Write(dialog.Text);
        }

        void Answer(string line)
        {
            var dialog = _dialogs.Peek();
            if (!dialog.TryAnswer(line, out string answer))
            {
                Console.Write(dialog.Text);
                return;
            }
            _dialogs.Pop();
            dialog.Answered(answer);
        }

        void RenderLater()
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                _loop.Post(Render);
            }, null, SettleMilliseconds, Timeout.Infinite);
        }

        void Render()
        {
            if (_app.MainPage != null)
                Console.Write(_screen.Render(_app.MainPage, PopupNavigation.Instance.PopupStack));
            if (_dialogs.Count > 0)
                Console.Write(_dialogs.Peek().Text);
            Console.WriteLine(">");
        }

        /// <summary>
        /// An alert or a prompt, answered by typing: a button's text for an alert (Enter alone
        /// for a single button), the text itself for a prompt, or /cancel for its cancel button.
        /// A null answer is the cancel button.
        /// </summary>
        sealed class Dialog
        {
            readonly string _title, _message, _accept, _cancel;
            readonly bool _isPrompt;

            public Dialog(string title, string message, string accept, string cancel, bool isPrompt, Action<string> answered)
            {
                _title = title;
                _message = message;
                _accept = accept;
                _cancel = cancel;
                _isPrompt = isPrompt;
                Answered = answered;
            }

            public Action<string> Answered { get; }

            public string Text => (_isPrompt ? "PROMPT " : "ALERT ") + _title + ": " + _message + Environment.NewLine
                + (_isPrompt
                    ? $"  type the text for \"{_accept}\", or /cancel for \"{_cancel}\""
                    : "  answer: " + string.Join(" | ", new[] { _accept, _cancel }.Where(b => b != null)))
                + Environment.NewLine;

            public bool TryAnswer(string line, out string answer)
            {
                answer = null;
                if (_isPrompt)
                {
                    answer = line == "/cancel" ? null : line;
                    return true;
                }
                if (_accept != null && string.Equals(line, _accept, StringComparison.OrdinalIgnoreCase))
                {
                    answer = _accept;
                    return true;
                }
                return string.Equals(line, _cancel, StringComparison.OrdinalIgnoreCase) || (_accept == null && line == "");
            }
        }
    }
}
