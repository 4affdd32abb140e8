// Stand-in for the front-office program's plugin API: the host's dialogs and popups.
using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// Returns a PhoneInputDialogResult, StringInputDialogResult or CardInputDialogResult, or
        /// null when the dialog is closed.
        /// </summary>
        InputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);

        void ChangeProgressBarMessage(string message);

        bool ShowYesNoPopup(string title, string message);

        void ShowOkPopup(string title, string message);

        void ShowErrorPopup(string message);

        DateTime? ShowDateNumpadPopup(DateTime initialValue, string title);

        string ShowKeyboard(string title, string initialText, bool multiline, int maxLength, bool capitalize, bool isPassword);
    }
}
