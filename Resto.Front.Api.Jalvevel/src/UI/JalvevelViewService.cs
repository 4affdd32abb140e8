/*
 * Shows the plugin's WPF dialogs inside the host: each dialog runs on its own STA thread while the
 * caller waits, with a view model built from the passed arguments and a result returned only when
 * the dialog is confirmed. Open windows are kept in a set so a dialog of the same type can be
 * found again. The host's main window handle is found by process title at construction and kept in
 * a static field. Win32 calls move the cursor and click a window, which ShowUpdateCustomerForm
 * uses on an open transaction form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Jalvevel.Api.Client;
using Resto.Front.Api.UI;
using System.Diagnostics;
using Resto.Front.Api.Jalvevel.UI.ViewModel.Base;
using Resto.Front.Api.Jalvevel.UI.ViewModel;
using System.Threading;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Jalvevel.UI
{
    internal class JalvevelViewService : IJalvevelViewService
    {
        [DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd,
           int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern bool GetWindowRect(HandleRef hwnd, out RECT rectangle);

        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, uint dwExtraInfo);

        private readonly IJalvevelClient _jalvevelClient;

        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x08;
        private const int MOUSEEVENTF_RIGHTUP = 0x10;

        /// <summary>
        /// Windows that are open or being set up, found by exact type through GetWindowByClass;
        /// InitWindowThread adds and removes them.
        /// </summary>
        private readonly HashSet<Window> _windows;

        /// <summary>
        /// Returns the handle found by the last constructed instance, or IntPtr.Zero if none was
        /// found.
        /// </summary>
        public static IntPtr IikoMainWindowHwnd
        { 
            get 
            { 
                return _iikoWindowHandle; 
            } 
        }

        public JalvevelViewService(IJalvevelClient jalvevelClient)
        {
            // The process scan runs on every construction and overwrites the shared static handle.
            _iikoWindowHandle = GetIikoWindowHandle();   
            _jalvevelClient = jalvevelClient;
            _windows = new HashSet<Window>();
        }

        /// <summary>
        /// Clicks at the horizontal center, a quarter of the way down the window: for Left 100,
        /// Right 500, Top 200 and Bottom 600 the click lands at (300, 300). Any exception is
        /// swallowed.
        /// </summary>
        public void ClickWindow(Window wnd)
        {
            try
            {
                var wih = new WindowInteropHelper(wnd);
                GetWindowRect(new HandleRef(wnd, wih.Handle), out var rect);
                int width = (rect.Right - rect.Left) / 2;
                int height = (rect.Bottom - rect.Top) / 4;
                LeftMouseClick(rect.Left + width, rect.Top + height);
            }
            catch (Exception) { }
        }

        public void LeftMouseClick(int x, int y)
        {
            // The cursor is moved to the screen position first, since mouse_event without the
            // absolute-move flag clicks where the cursor is.
            SetCursorPos(x, y);
            mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, (uint)x, (uint)y, 0, 0);
        }

        /// <summary>
        /// Uses the static handle, so it needs no instance once one has been constructed.
        /// </summary>
        public static void BringToFrontIikoWindow()
        {
            SetForegroundWindow(_iikoWindowHandle);
        }

        /// <summary>
        /// Takes the first process whose main window title, in lower case, contains "iikofront"; a
        /// process without a main window has an empty title and never matches.
        /// </summary>
        private IntPtr GetIikoWindowHandle()
        {
            var p = Process.GetProcesses().FirstOrDefault(x =>
            {
                var title = x.MainWindowTitle.ToLower();
                return title.Contains("iikofront");
            });

            if (p == null)
            {
                return IntPtr.Zero;
            }

            return p.MainWindowHandle;
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of T does not match; returns null when no
        /// such window is in the set.
        /// </summary>
        private Window GetWindowByClass<T>()
        {
            return _windows.FirstOrDefault(x => x.GetType() == typeof(T));
        }

        /// <summary>
        /// Laid out like the Win32 RECT that GetWindowRect fills: four ints in left, top, right,
        /// bottom order.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private static IntPtr _iikoWindowHandle = IntPtr.Zero;

        /// <summary>
        /// The arguments are this, the view manager, an empty phone, the customer and the client,
        /// in the order the view model reads them. The call blocks until the dialog closes, and
        /// only then is an open transaction form made topmost and clicked.
        /// </summary>
        public Customer ShowUpdateCustomerForm(IViewManager viewManager, Customer customer)
        {
            var result = InitWindowThread<RegistrationFormViewModel, RegistrationForm, Customer>(
                "Редактирование клиента", this, viewManager, "", customer, _jalvevelClient);

            // костыль, привязка iikoWindow не работает
            var wnd = GetWindowByClass<TransactionInfoForm>();
            if (wnd != null)
            {
                wnd.Topmost = true;
                ClickWindow(wnd);
            }
            return result;
        }

        /// <summary>
        /// Same argument layout as ShowUpdateCustomerForm, but with the given phone, no customer
        /// and a trailing false.
        /// </summary>
        public Customer ShowRegistrationForm(IViewManager viewManager, string phone = "")
        {
            return InitWindowThread<RegistrationFormViewModel, RegistrationForm, Customer>(
                "Регистрация клиента", this, viewManager, phone, null, _jalvevelClient, false);
        }

        public Transaction ShowTransactionForm(IViewManager viewManager, Customer customer, DiscountCalculate discountCalculate)
        {
            // The title is empty, and the arguments are this, the view manager, the customer, the
            // discount calculation and the client.
            return InitWindowThread<TransactionInfoFormViewModel, TransactionInfoForm, Transaction>(
                string.Empty, this, viewManager, customer, discountCalculate, _jalvevelClient);
        }

        /// <summary>
        /// Blocks the caller until the dialog closes. The arguments go to the view model constructor
        /// as its one object[] argument, in the order that it reads them. Any failure yields
        /// default(TResult).
        /// </summary>
        private TResult InitWindowThread<TViewModel, TView, TResult>(string title = "", params object[] args) 
            where TViewModel : ViewModelBase<TResult>
            where TView : Window, new()
        {
            var result = default(TResult);
            // WPF windows need an STA thread, so each dialog gets its own; Join makes the caller
            // wait, and result is read only after the thread has written it.
            var thread = new Thread(() =>
            {
                Window window = null;
                try
                {
                    // An open window of the same type is reused with the new view model; otherwise
                    // a new one is made and added to the set.
                    window = GetWindowByClass<TView>();
                    if (window == null)
                    {
                        window = new TView();
                        _windows.Add(window);
                    }

                    var model = Activator.CreateInstance(typeof(TViewModel), new object[] { args }) as TViewModel;
                    model.Title = title;
                    window.DataContext = model;
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    window.ShowActivated = true;

                    // Creates the Win32 handle before the window is shown.
                    new WindowInteropHelper(window).EnsureHandle();
                    window.Topmost = true;
                    window.ShowDialog();
                    // Removed once the dialog closes, so a later call of the same type makes a
                    // fresh window.
                    _windows.Remove(window);                   
                    // Only a confirmed dialog (DialogResult true) reads the model's value;
                    // cancelling or closing gives default, such as null for Customer.
                    result = window.DialogResult == true ? model.Result.Value : default(TResult);
                }
                catch (Exception e) 
                {
                    // The window is dropped, so the next dialog of its type makes a new one.
                    _windows.Remove(window);
                    PluginContext.Log.Error(e.Message);
                    result = default(TResult);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }
    }
}
