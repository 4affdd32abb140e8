/*
 * Backs the form where the operator decides, for a customer already found, whether to write off or
 * accrue loyalty points. The constructor unpacks the customer, the calculated discount and the
 * client from the argument array and sets which referrer elements are shown. Commands let the user
 * attach a referrer by code, edit the customer through the update form, or close the form with a
 * Transaction built from the DiscountCalculate values.
 */
using System;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Jalvevel.Helpers;
using Resto.Front.Api.Jalvevel.UI.ViewModel.Base;
using Jalvevel.Api.Client;
using Resto.Front.Api.UI;
using System.Windows;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel
{
    internal class TransactionInfoFormViewModel : ViewModelBase<Transaction>
    {
        #region Private Fields

        private Customer _customer;
        private IViewManager _viewManager;
        /// <summary>
        /// Holds the figures every transaction is built from: PointsAccrual, Discount and
        /// MaxPoints.
        /// </summary>
        private DiscountCalculate _discountCalculate;
        private readonly IJalvevelClient _jalvevelClient;
        private int _selectedGender;
        /// <summary>
        /// Exactly one of this flag and the next is true at a time: the referrer's name is shown
        /// when one exists, otherwise the button for entering a referral code.
        /// </summary>
        private bool _refererVisibility;
        private bool _refererButtonVisibility;

        #endregion

        #region Properties

        public int SelectedGender
        {
            get => _selectedGender;
            set => SetField(ref _selectedGender, value);
        }

        public string[] GenderList => new[] { "", "Мужской", "Женский" };

        #endregion

        /// <summary>
        /// Expected args layout: [0] view service (read by the base class), [1] IViewManager, [2]
        /// Customer, [3] DiscountCalculate, [4] IJalvevelClient; a non-empty array shorter than
        /// five throws IndexOutOfRangeException.
        /// </summary>
        public TransactionInfoFormViewModel([CanBeNull]object[] args = null) : base(args)
        {
            if (_args != null && _args.Length > 0)
            {
                _viewManager = (IViewManager)(_args[1]);
                _customer = (Customer)(_args[2]);
                _discountCalculate = (DiscountCalculate)(_args[3]);
                _jalvevelClient = (IJalvevelClient)(_args[4]);

                // Gender parsing here lowercases first, so "M" and "m" both select index 1.
                if (_customer.Gender != null)
                {
                    SelectedGender = _customer.Gender.ToLower() switch
                    {
                        "m" => 1,
                        "f" => 2,
                        _ => 0,
                    };
                }
            }

            // если реферер выбран (рефер существует)
            var refererExists = !string.IsNullOrWhiteSpace(_customer?.RefererName);
            // With no customer, or a blank RefererName, only the referral-code button is visible.
            RefererButtonVisibility = !refererExists;
            RefererVisibility = refererExists;
        }

        #region Public Properties

        public bool RefererVisibility
        {
            get => _refererVisibility;
            set => SetField(ref _refererVisibility, value);
        }

        public bool RefererButtonVisibility
        {
            get => _refererButtonVisibility;
            set => SetField(ref _refererButtonVisibility, value);
        }

        public DiscountCalculate Discount
        {
            get => _discountCalculate;
            set => SetField(ref _discountCalculate, value);
        }

        public Customer Customer
        {
            get => _customer;
            set => SetField(ref _customer, value);
        }
        #endregion


        /// <summary>
        /// Like the registration form's numeric keyboard; returnFocus false leaves topmost off for
        /// a caller that restores it itself.
        /// </summary>
        private string ShowNumericStringKeyboard(Window wnd, string title, string initialValue, Func<string, bool> validation = null, string errorMessage = null, bool returnFocus = true)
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
            // Validation runs only on a non-null entry; a failed check shows errorMessage and
            // returns null.
            if (res != null && validation != null)
            {
                if (!validation.Invoke(res))
                {
                    _viewManager.ShowOkPopup("JalveVel", errorMessage);
                    res = null; // скидываем результат, т.к. валидация некорректна. 
                }
            }
            if(returnFocus)
                wnd.Topmost = true;
            return res;
        } 
        #region Commands
        private RelayCommand<Window> _setRefCode;
        public RelayCommand<Window> SetRefCode
        {
            get
            {
                return _setRefCode ?? (_setRefCode = new RelayCommand<Window>(wnd =>
                {
                    wnd.Topmost = false;
                    try
                    {
                        JalvevelViewService.BringToFrontIikoWindow();


                        // No initial value and the eight-digit rule; returnFocus is false because
                        // the finally block below restores topmost after the server calls.
                        var refCode = ShowNumericStringKeyboard(wnd, "Реферальный код", null, res =>
                                {
                                    return ValidationUtils.ValidateRefCode(res);
                                }, "Реферальный код не соответствует формату",false);


                        if (refCode != null)
                        {
                            // The progress message is set before the two blocking client calls.
                            _viewManager.ChangeProgressBarMessage("Ожидание ответа от сервера...");
                            // Links the referrer to this customer's id, then re-reads the account
                            // by phone because the referrer name is taken from that response.
                            _jalvevelClient.CreateReferrerByCodeAsync(_customer.Id, refCode).GetAwaiter().GetResult();
                            var acc = _jalvevelClient.GetAccountAsync(this.Customer.Phone, null, null, null, true).GetAwaiter().GetResult();

                            // The name is written into the existing Customer object, so the
                            // Customer setter never runs; OnPropertyChanged is raised by hand so
                            // the bindings refresh.
                            this.Customer.RefererName = acc.Data.ReferrerAccount?.ClientName;
                            OnPropertyChanged(nameof(Customer));
                            PluginContext.Operations.AddNotificationMessage("Реферальный код введен успешно!", "JalveVel");

                            // Once a referrer is set the code button is hidden and the name shown,
                            // so a second code cannot be entered from this form.
                            RefererVisibility = true;
                            RefererButtonVisibility = false;
                        }
                    }
                    catch (JalvevelResponseException e)
                    {
                        // Client errors show their own message, others a generic one; the window
                        // stays open and finally restores topmost in every case.
                        PluginContext.Log.Error(e.Message);
                        _viewManager.ShowErrorPopup(e.Message);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error(e.Message);
                        _viewManager.ShowErrorPopup("Ошибка запроса данных с сервера! Обратитесь к вашему администратору.");
                    }
                    finally
                    {
                        wnd.Topmost = true;
                    }
                }));
            }
        }


        private RelayCommand<Window> _updateCustomerCommand;
        public RelayCommand<Window> UpdateCustomerCommand
        {
            get
            {
                return _updateCustomerCommand ?? (_updateCustomerCommand = new RelayCommand<Window>(wnd =>
                {
                    // Topmost is dropped so the update form can open above this one, and restored
                    // whether or not it was saved.
                    wnd.Topmost = false;

                    // _jalvevelViewService was set by the base class from slot 0; the current
                    // Customer is passed in for editing.
                    var result = _jalvevelViewService.ShowUpdateCustomerForm(_viewManager, this.Customer);
                    // A null result means the form was cancelled and nothing changed.
                    if(result != null)
                    {
                        this.Customer = result;

                        // Unlike the constructor, this mapping is case-sensitive: only lowercase
                        // "m" and "f" select 1 and 2, and null gives 0.
                        SelectedGender = this.Customer.Gender switch
                        {
                            "m" => 1,
                            "f" => 2,
                            _ => 0,
                        };

                        // Raised again because the setter skips the event when the returned
                        // customer equals the current one.
                        OnPropertyChanged(nameof(Customer));
                    }

                    wnd.Topmost = true;
                }));
            }
        }

        private RelayCommand<Window> _substractCommand;
        public RelayCommand<Window> SubstractCommand
        {
            get
            {
                return _substractCommand ?? (_substractCommand = new RelayCommand<Window>(wnd =>
                    {
                        try
                        {
                            // A write-off is refused when no points may be spent; the popup shows
                            // and the window stays open.
                            if (_discountCalculate.MaxPoints == 0)
                            {
                                wnd.Topmost = false;
                                JalvevelViewService.BringToFrontIikoWindow();
                                _viewManager.ShowErrorPopup("Не достаточно бонусов для списания!");
                                wnd.Topmost = true;
                                return;
                            }

                            wnd.DialogResult = true;
                            // A write-off always spends the full allowed amount: with MaxPoints
                            // 150, Points is 150 too; no smaller number is entered here.
                            var transaction = new Transaction()
                            {
                                PointsAccrual = _discountCalculate.PointsAccrual,
                                Customer = this.Customer,
                                Date = DateTime.Now,
                                Discount = _discountCalculate.Discount,
                                MaxPoints = _discountCalculate.MaxPoints,
                                Points = _discountCalculate.MaxPoints,
                                TransactionType = TransactionType.Substract,

                            };
                            this.Result = new DialogResult<Transaction>(transaction);
                            // Closing hands the Transaction back through Result; the caller tells
                            // a write-off from an accrual by TransactionType.
                            wnd.Close();
                        }
                        catch (Exception e)
                        {
                            // Any exception is shown to the operator as its raw message.
                            _viewManager.ShowErrorPopup(e.Message);
                        }
                    }
                ));
            }
        }

        private RelayCommand<Window> _accrualCommand;
        public RelayCommand<Window> AccrualCommand
        {
            get
            {
                return _accrualCommand ?? (_accrualCommand = new RelayCommand<Window>(wnd =>
                    {
                        try
                        {
                            wnd.DialogResult = true;
                            // An accrual spends nothing, so Points and MaxPoints are 0 while
                            // PointsAccrual and Discount still come from the calculation; there is
                            // no balance check here.
                            var transaction = new Transaction()
                            {
                                PointsAccrual = _discountCalculate.PointsAccrual,
                                Customer = this.Customer,
                                Date = DateTime.Now,
                                Discount = _discountCalculate.Discount,
                                MaxPoints = 0,
                                Points = 0,
                                TransactionType = TransactionType.Accrual
                            };
                            this.Result = new DialogResult<Transaction>(transaction);
                            wnd.Close();
                        }
                        catch (Exception e)
                        {
                            _viewManager.ShowErrorPopup(e.Message);
                        }
                    }
                ));
            }
        }
        #endregion
    }
}
