// Stand-in for the front-office program's screen: answers each dialog with the operator's input
// given to it beforehand, and records every popup and progress message.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class ViewManager : IViewManager
    {
        private readonly Queue<object> _inputs = new Queue<object>();

        /// <summary>
        /// Popups and progress messages, each with its kind in front.
        /// </summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>
        /// Queues the operator's answers, one for each dialog in turn: an InputDialogResult (null
        /// closes the dialog), a bool for a yes/no popup, a DateTime? or a string for the keyboard.
        /// </summary>
        public ViewManager Answer(params object[] inputs)
        {
            foreach (var input in inputs)
                _inputs.Enqueue(input);
            return this;
        }

        public InputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
            => Next<InputDialogResult>("Input: " + title);

        public void ChangeProgressBarMessage(string message) => Shown.Add("Progress: " + message);

        public bool ShowYesNoPopup(string title, string message) => Next<bool>($"YesNo: {title}: {message}");

        public void ShowOkPopup(string title, string message) => Shown.Add($"Ok: {title}: {message}");

        public void ShowErrorPopup(string message) => Shown.Add("Error: " + message);

        public DateTime? ShowDateNumpadPopup(DateTime initialValue, string title) => Next<DateTime?>("Date: " + title);

        public string ShowKeyboard(string title, string initialText, bool multiline, int maxLength, bool capitalize, bool isPassword)
            => Next<string>("Keyboard: " + title);

        private T Next<T>(string shown)
        {
            Shown.Add(shown);
            if (_inputs.Count == 0)
                throw new InvalidOperationException("The operator gave no answer for: " + shown);
            return (T)_inputs.Dequeue();
        }
    }
}
