/*
 * Backs the customer form used both to register a new loyalty customer and to edit an existing
 * one. The constructor unpacks the argument array; when a Customer is passed, its fields prefill
 * the form and the form works in edit mode. Each field is filled through front popups (date
 * numpad, phone dialog, on-screen keyboards), with the form's window taken out of topmost while a
 * popup is open. ApplyCommandHandler checks the required fields, calls the loyalty client
 * synchronously to update or create the account and returns the resulting Customer as the dialog
 * result.
 */
using System;
using System.Linq;
using System.Windows;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Jalvevel.Helpers;
using Resto.Front.Api.Jalvevel.UI.ViewModel.Base;
using Jalvevel.Api.Client;
using Jalvevel.Api.Client.Enums;
using Jalvevel.Api.Client.Models.Account;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using Segment = Jalvevel.Api.Client.Segment;
using System.Windows.Controls.Primitives;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel
{
    internal class RegistrationFormViewModel : ViewModelBase<Customer>
    {
        #region Private Fields

        private string _phone;
        private string _referalCode;
        private string _customerName;
        private string _comment;
        private string _email;
        private DateTime? _birth;
        /// <summary>
        /// Supplies every popup the form opens; taken from slot 1.
        /// </summary>
        private IViewManager _viewManager;
        private bool _isConsentAdvertising;
        private bool _isConsentSms;
        /// <summary>
        /// Used only by UpdateCustomer and CreateCustomer; stays null unless a fifth argument is
        /// passed.
        /// </summary>
        private readonly IJalvevelClient _jalvevelClient;
        /// <summary>
        /// Non-null means edit mode: Apply updates this account, and the referral code can no
        /// longer be entered.
        /// </summary>
        private Customer _customer;
        /// <summary>
        /// Index into GenderList: 0 is unset, 1 male, 2 female; the same numbers are mapped to and
        /// from the "m"/"f" strings and the Gender enum below.
        /// </summary>
        private int _selectedGender;

        #endregion

        #region Properties

        public int SelectedGender
        {
            get => _selectedGender;
            set => SetField(ref _selectedGender, value);
        }

        /// <summary>
        /// Builds a new array on each read; its order must match the SelectedGender indexes.
        /// </summary>
        public string[] GenderList => new[] { "", "Мужской", "Женский" };

        #endregion

        /// <summary>
        /// Expected args layout: [0] view service, [1] IViewManager, [2] phone, optionally [3]
        /// Customer for editing and [4] IJalvevelClient.
        /// </summary>
        public RegistrationFormViewModel([CanBeNull]object[] args = null) : base(args)
        {
            if (_args != null && _args.Length > 0)
            {
                _viewManager = (IViewManager) (_args[1]);
                // The phone from slot 2 is only a starting value; an edited customer's own phone
                // replaces it below.
                Phone = (string) (_args[2]);

                if (args.Length >= 4)
                {
                    // Slot 3 may hold null, in which case the form stays in create mode.
                    _customer = (Customer) (_args[3]);
                    if (_customer != null)
                    {
                        Phone = _customer.Phone;
                        Email = _customer.Email;
                        Comment = _customer.Comment;
                        Birth = _customer.Birthday;
                        ReferalCode = _customer.ReferalCode;
                        CustomerName = _customer.Name;
                        IsConsentAdvertising = _customer.IsConsentAdvertising;
                        IsConsentSms = _customer.IsConsentSms;
                        // Gender is compared case-insensitively; null or any other value, such as
                        // "x", gives 0, the empty entry.
                        SelectedGender = _customer.Gender?.ToLower() switch
                        {
                            "m" => 1,
                            "f" => 2,
                            _ => 0,
                        };
                    }
                }

                if (args.Length >= 5)
                {
                    _jalvevelClient = (IJalvevelClient) (args[4]);
                }
            }
        }

        #region Public Properties

        public string Comment
        {
            get => _comment;
            set => SetField(ref _comment, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetField(ref _phone, value);
        }

        public DateTime? Birth
        {
            get => _birth;
            set => SetField(ref _birth, value);
        }

        public string ReferalCode
        {
            get => _referalCode;
            set => SetField(ref _referalCode, value);
        }

        public string CustomerName
        {
            get => _customerName;
            set => SetField(ref _customerName, value);
        }

        public string Email
        {
            get => _email;
            set => SetField(ref _email, value);
        }

        public bool IsConsentAdvertising
        {
            get => _isConsentAdvertising;
            set => SetField(ref _isConsentAdvertising, value);
        }

        public bool IsConsentSms
        {
            get => _isConsentSms;
            set => SetField(ref _isConsentSms, value);
        }

        #endregion

        #region Commands
        #region ShowBirthWindowCommand > Выбор даты рождения

        private RelayCommand<Window> _birthBoxCommand;

        public RelayCommand<Window> ShowBirthWindowCommand
        {
            get
            {
                return _birthBoxCommand ?? (_birthBoxCommand = new RelayCommand<Window>(wnd =>
                {
                    // The window leaves topmost so the front's date numpad can appear above it;
                    // topmost is restored after the popup closes.
                    wnd.Topmost = false;

                    JalvevelViewService.BringToFrontIikoWindow();

                    // Opens at the current birthday, or at today when none is set; a null result
                    // leaves Birth unchanged.
                    var date = _viewManager.ShowDateNumpadPopup(Birth ?? DateTime.Now, "");

                    if (date != null)
                    {
                        // Future dates are clamped: picking tomorrow stores DateTime.Now itself,
                        // including its time of day.
                        Birth = date > DateTime.Now ? DateTime.Now : date;
                    }

                    wnd.Topmost = true;
                }));
            }
        }

        #endregion

        #region ShowPhoneWindowCommand

        private RelayCommand<Window> _phoneBoxCommand;

        public RelayCommand<Window> ShowPhoneWindowCommand
        {
            get
            {
                return _phoneBoxCommand ?? (_phoneBoxCommand = new RelayCommand<Window>(wnd =>
                {
                    wnd.Topmost = false;

                    JalvevelViewService.BringToFrontIikoWindow();

                    var settings = new ExtendedInputDialogSettings()
                    {
                        EnablePhone = true,
                        TabTitlePhone = "Номер телефона"
                    };

                    var phoneResult = _viewManager.ShowExtendedInputDialog("Телефон клиента", "Введите номер телефона клиента", settings);
                    if (phoneResult != null)
                    {
                        // The dialog enables only the phone tab, so its result is cast to
                        // PhoneInputDialogResult; a null result keeps the old phone.
                        Phone = ((PhoneInputDialogResult) phoneResult).PhoneNumber;
                    }

                    wnd.Topmost = true;
                }));
            }
        }

        #endregion

        #region ConsentAdvertising

        private RelayCommand<ToggleButton> _consentAdvertisingCommand;
        public RelayCommand<ToggleButton> ConsentAdvertisingCommand
        {
            get
            {
                return _consentAdvertisingCommand ?? (_consentAdvertisingCommand = new RelayCommand<ToggleButton>(btn =>
                    {
                        // An indeterminate toggle (IsChecked null) keeps the current consent
                        // instead of clearing it.
                        IsConsentAdvertising = btn.IsChecked != null ? ((bool) btn.IsChecked) : IsConsentAdvertising;
                    }
                ));
            }
        }
        #endregion

        #region ConsentSms

        private RelayCommand<ToggleButton> _consentSmsCommand;
        public RelayCommand<ToggleButton> ConsentSmsCommand
        {
            get
            {
                return _consentSmsCommand ?? (_consentSmsCommand = new RelayCommand<ToggleButton>(btn =>
                    {
                        // Same rule as advertising consent: a null IsChecked leaves IsConsentSms
                        // as it was.
                        IsConsentSms = btn.IsChecked != null ? ((bool)btn.IsChecked) : IsConsentSms;
                    }
                ));
            }
        }
        #endregion

        #region ShowEmailWindow
        private RelayCommand<Window> _showEmailCommand;
        public RelayCommand<Window> ShowEmailCommand
        {
            get
            {
                return _showEmailCommand ?? (_showEmailCommand = new RelayCommand<Window>(wnd =>
                    {
                        // Limited to 100 characters and checked by ValidationUtils.ValidateEmail;
                        // an invalid entry shows a popup and comes back as null, so Email keeps
                        // its previous value.
                        var email = ShowTextKeyboard(wnd, Email, 100, res =>
                        {
                            return ValidationUtils.ValidateEmail(res);
                        }, "Email не соответствует формату");

                        if(email != null)
                        {
                            Email = email;
                        }
                    }
                ));
            }
        }
        #endregion

        #region ShowCustomerNameWindow
        private RelayCommand<Window> _customerNameCommand;
        public RelayCommand<Window> ShowCustomerNameCommand
        {
            get
            {
                return _customerNameCommand ?? (_customerNameCommand = new RelayCommand<Window>(wnd =>
                    {
                        // No validation and the default 255-character limit; a null result keeps
                        // the current name.
                        var res = ShowTextKeyboard(wnd, CustomerName);
                        if(res != null)
                        {
                            CustomerName = res;
                        }
                    }
                ));
            }
        }

        #endregion

        #region ShowReferalCodeWindow
        private RelayCommand<Window> _referalCodeCommand;
        public RelayCommand<Window> ShowReferalCodeCommand
        {
            get
            {
                return _referalCodeCommand ?? (_referalCodeCommand = new RelayCommand<Window>(wnd =>
                {
                    // In edit mode the referral code is fixed, so the command does nothing.
                    if (_customer != null)
                    {
                        return;
                    }

                    // Accepted only as exactly eight digits, e.g. "12345678"; "1234567" is
                    // rejected with a popup and yields null.
                    var code = ShowNumericStringKeyboard(wnd, "Реферальный код", ReferalCode, res => 
                        {
                            return ValidationUtils.ValidateRefCode(res);
                        }, "Реферальный код не соответствует формату");


                    if (code != null)
                    {
                        ReferalCode = code;
                    }
                }));
            }
        }
        #endregion

        #region ShowCommentWindow
        private RelayCommand<Window> _commentCommand;
        public RelayCommand<Window> ShowCommentCommand
        {
            get
            {
                return _commentCommand ?? (_commentCommand = new RelayCommand<Window>(wnd =>
                    {
                        // Comments allow up to 1024 characters and are not validated.
                        var res = ShowTextKeyboard(wnd, Comment, 1024);
                        if (res != null)
                        {
                            Comment = res;
                        }
                    }
                ));
            }
        }
        #endregion


        /// <summary>
        /// Sends every form field for the existing account id and blocks until the client responds;
        /// GetAwaiter().GetResult() rethrows the original exception, which ApplyCommandHandler
        /// catches. The returned Customer takes only the name from the response; card data, id,
        /// referral code, referrer and segments are copied from the customer being edited, the rest
        /// from the form.
        /// </summary>
        private Customer UpdateCustomer(Gender? gender)
        {
            var acc = _jalvevelClient.UpdateAccountAsync(new AccountUpdateRequest()
            { 
                Birthday = Birth,
                ClientName = CustomerName,
                ConsentAdvertising = IsConsentAdvertising,
                ConsentSms = IsConsentSms,
                Id = _customer.Id,
                Gender = gender,
                Email = Email,
                Phone = Phone,
                Comment = Comment
            }).GetAwaiter().GetResult();

            // Gender goes back to "m"/"f" so the constructor's parsing can read it again; index 0
            // gives null.
            return new Customer
            {
                Phone = Phone,
                Name = acc.Data.ClientName,
                CardBarcode = _customer.CardBarcode,
                CardNumber = _customer.CardNumber,
                Id = _customer.Id,
                Birthday = Birth,
                Gender = SelectedGender switch
                {
                    1 => "m",
                    2 => "f",
                    _ => null,
                },
                IsConsentAdvertising = IsConsentAdvertising,
                IsConsentSms = IsConsentSms,
                ReferalCode = _customer.ReferalCode,
                RefererName = _customer.RefererName, // при этом действии Рефер не может поменяться
                Email = Email,
                Comment = Comment,
                Segments = _customer.Segments
            };
        }

        /// <summary>
        /// Registers a new account from the form, passing the referral code to link a referrer, and
        /// blocks until the client answers. After a notification the account is read back by phone:
        /// the referrer name, comment and segment names come from that read, while phone, name,
        /// card number, barcode, id and referral code come from the create response.
        /// </summary>
        private Customer CreateCustomer(Gender? gender)
        {
            var acc = _jalvevelClient.CreateAccountAsync(new AccountCreateRequest
            {
                Birthday = Birth,
                ConsentAdvertising = IsConsentAdvertising,
                ConsentSms = IsConsentSms,
                Email = Email,
                Gender = gender,
                Name = CustomerName,
                Phone = Phone,
                ReferCode = ReferalCode,
                Comment = Comment,
            }).GetAwaiter().GetResult();

            // The notification is posted before the follow-up read, so if GetAccountAsync fails
            // the account already exists yet Apply reports an error.
            PluginContext.Operations.AddNotificationMessage("Клиент успешно создан!", "JalveVel");
            var account = _jalvevelClient.GetAccountAsync(Phone, null, null, null, true).GetAwaiter().GetResult();

            return new Customer
            {
                Phone = acc.Data.Phone,
                Name = acc.Data.ClientName,
                CardBarcode = acc.Data.Barcode,
                CardNumber = acc.Data.Number,
                Id = acc.Data.Id,
                Birthday = Birth,
                Gender = SelectedGender switch
                {
                    1 => "m",
                    2 => "f",
                    _ => null,
                },
                IsConsentAdvertising = IsConsentAdvertising,
                IsConsentSms = IsConsentSms,
                ReferalCode = acc.Data.ReferCode,
                Email = Email,
                RefererName = account.Data.ReferrerAccount?.ClientName, // при регистрации Рефер может быть null
                Comment = account.Data.Comment,
                Segments = account.Data.Segments?.Select(s => s.Name)?.ToArray()
            };

        }

        private RelayCommand<Window> _applyCommand;

        public RelayCommand<Window> ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand = new RelayCommand<Window>(ApplyCommandHandler));
            }
        }


        /// <summary>
        /// Экранная клавиатура для ввода строки.<br/>
        /// <paramref name="wnd"/>       Окно, поверх которого показывается клавиатура.<br/>
        /// <paramref name="initialValue"/> Начальное значение: это значение будет отображено
        /// при открытии <br/>
        /// <paramref name="maxLength"/>    Максимальная длина набираемой строки.<br/>
        /// <br/>
        /// <paramref name="validation"/>   Функция проверки валидности. <br/>
        /// <paramref name="errorMessage"/> Сообщение об ошибке. Показывается, если <br/>
        /// валидация не прошла.
        /// </summary>
        /// <returns>Введённая строка или null.</returns>
        private string ShowTextKeyboard(Window wnd, string initialValue, int maxLength=255, Func<string,bool> validation = null, string errorMessage = null)
        {
            // Dropping topmost and bringing the front window forward lets the front's keyboard
            // appear over this form.
            wnd.Topmost = false;

            JalvevelViewService.BringToFrontIikoWindow();

            // maxLength bounds the typed text; a null result skips validation and is returned as
            // is.
            var res = _viewManager.ShowKeyboard("Введите текст", initialValue, true, maxLength, false, false);

            if (res != null && validation != null)
            {
                // On failure errorMessage is shown and the text is dropped, so callers only ever
                // get null or a value that passed validation.
                if (!validation.Invoke(res))
                {
                    _viewManager.ShowOkPopup("JalveVel", errorMessage);
                    res = null; // скидываем результат, т.к. валидация некорректна. 
                }
            }

            wnd.Topmost = true;
            return res;

        }

        /// <summary>
        /// Same flow as ShowTextKeyboard but through the extended dialog with only the
        /// numeric-string tab enabled, so the result is cast to StringInputDialogResult; title
        /// labels both the dialog and the tab.
        /// </summary>
        private string ShowNumericStringKeyboard(Window wnd, string title, string initialValue, Func<string, bool> validation = null, string errorMessage = null)
        {
            wnd.Topmost = false;
            JalvevelViewService.BringToFrontIikoWindow();

            var settings = new ExtendedInputDialogSettings()
            {
                EnableNumericString = true,
                TabTitleNumericString = title,
            };

            var result = _viewManager.ShowExtendedInputDialog(title, "Введите значение", settings);

            var res = result != null ? ((StringInputDialogResult)result).Result : null;
            if(res != null && validation != null)
            {
                if(!validation.Invoke(res))
                {
                    _viewManager.ShowOkPopup("JalveVel", errorMessage);
                    res = null; // скидываем результат, т.к. валидация некорректна. 
                }
            }
            wnd.Topmost = true;
            return res;
        }

        private void ApplyCommandHandler(Window wnd)
        {
            // Maps the selected index to the client's Gender enum before the request: 1 is M, 2 is
            // F, and 0 is sent as null.
            var gender = SelectedGender switch
            {
                1 => Gender.M,
                2 => Gender.F,
                _ => (Gender?)null,
            };

            try
            {
                wnd.Topmost = false;

                JalvevelViewService.BringToFrontIikoWindow();

                // Phone and name are required; either one missing shows a popup, restores topmost
                // and keeps the form open for correction.
                if (string.IsNullOrWhiteSpace(Phone))
                {
                    _viewManager.ShowOkPopup("JalveVel", "Поле \"Телефон\" не может быть пустым!");
                    wnd.Topmost = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(CustomerName))
                {
                    _viewManager.ShowOkPopup("JalveVel", "ФИО клиента обязательно к заполнению!");
                    wnd.Topmost = true;
                    return;
                }

                // The progress text is set before the blocking server call below.
                _viewManager.ChangeProgressBarMessage("Ожидание ответа от сервера...");
                // Edit mode updates the passed customer, otherwise a new account is created; both
                // block the UI thread until the response arrives.
                Customer customer = _customer != null ? UpdateCustomer(gender) : CreateCustomer(gender);
                // DialogResult true together with Result lets the caller tell a saved customer
                // from a cancel, which CloseCommand reports as false.
                wnd.DialogResult = true;
                this.Result = new DialogResult<Customer>(customer);
                wnd.Close();
            }
            catch (JalvevelResponseException e)
            {
                // The client's error message is logged and shown unchanged; other exceptions get a
                // generic message. In both cases the window stays open with topmost restored, so
                // Apply can be retried.
                PluginContext.Log.Error(e.Message);
                _viewManager.ShowErrorPopup(e.Message);
                wnd.Topmost = true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                _viewManager.ShowErrorPopup("Ошибка запроса данных с сервера! Обратитесь к вашему администратору.");
                wnd.Topmost = true;
            }
        }
        #endregion 



    }
}
