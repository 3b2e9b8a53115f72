// Stand-in for a phone's modal dialogs: an alert, action sheet or question waiting for the user's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace HeadlessForms
{
    /// <summary>
    /// A dialog waiting for an answer: an alert (DisplayAlert), an action sheet (DisplayActionSheet)
    /// or a question (HeadlessPlatform.AskAsync).
    /// </summary>
    public class Prompt
    {
        readonly Action<string> _answer;

        Prompt(string text, bool secret, Action<string> answer)
        {
            Text = text;
            IsSecret = secret;
            _answer = answer;
        }

        /// <summary>The lines shown to the user.</summary>
        public string Text { get; }

        /// <summary>True when the answer should not be echoed (a password).</summary>
        public bool IsSecret { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>
        /// Answers the prompt: for an alert the accept text (case-insensitive) is true, anything else false;
        /// for an action sheet a button text or its number (buttons first, then cancel, then destruction).
        /// </summary>
        public void Answer(string answer)
        {
            if (IsAnswered)
                return;
            IsAnswered = true;
            _answer(answer ?? "");
        }

        internal static Prompt ForAlert(AlertArguments args)
        {
            var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
            var text = $"ALERT {args.Title}: {args.Message}\n" + string.Join(" ", buttons.Select(b => $"[{b}]"));
            return new Prompt(text, false, answer =>
            {
                var index = FindButton(buttons, answer);
                args.SetResult(args.Accept != null && index >= 0 && buttons[index] == args.Accept);
            });
        }

        internal static Prompt ForActionSheet(ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            var lines = new List<string> { $"ACTION SHEET {args.Title}" };
            for (int i = 0; i < buttons.Count; i++)
                lines.Add($"{i + 1}. {buttons[i]}");
            var extra = new[] { args.Cancel, args.Destruction }.Where(b => b != null).ToList();
            if (extra.Count > 0)
                lines.Add(string.Join(" ", extra.Select(b => $"[{b}]")));
            var all = buttons.Concat(extra).ToList();
            return new Prompt(string.Join("\n", lines), false, answer =>
            {
                var index = FindButton(all, answer);
                args.SetResult(index >= 0 ? all[index] : args.Cancel);
            });
        }

        internal static Prompt ForQuestion(string question, bool secret, TaskCompletionSource<string> result)
        {
            return new Prompt($"? {question}", secret, answer => result.TrySetResult(answer));
        }

        static int FindButton(List<string> buttons, string answer)
        {
            answer = answer.Trim();
            var index = buttons.FindIndex(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(answer, out int number) && number >= 1 && number <= buttons.Count)
                index = number - 1;
            return index;
        }
    }
}
