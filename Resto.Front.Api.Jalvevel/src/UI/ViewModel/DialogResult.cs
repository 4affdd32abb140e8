/*
 * Wraps a single dialog value, set only in the constructor because its setter is private.
 */
using Jalvevel.Api.Client;
using Resto.Front.Api.Jalvevel.UI.ViewModel.Base;
using System.Runtime.CompilerServices;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel
{
    internal record DialogResult<T>
    {
        public DialogResult(T val)
        {
            Value = val;
        }

        public T Value { get; private set; }
    }
}
