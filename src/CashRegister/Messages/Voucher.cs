/*
 * Holds a voucher definition with a name, a currency and a minimum value, exposed to COM through a
 * generated dual interface. Each setter calls OnPropertyChanged only when it receives a different
 * value.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Voucher : CashRegisterMessage
    {
        private string name;
        private Currency currency;
        private int minValue;

        /// <summary>
        /// These attributes give the Hungarian display name and limit the name to 32 characters.
        /// Only code that runs data-annotation validation enforces them; the setter does not.
        /// </summary>
        [DisplayName("Név")]
        [StringLength(32, ErrorMessage = "A termék nevének maximális hossza 32 karakter lehet!")]
        [Required]
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        [DisplayName("Pénznem")]
        [Required]
        public Currency Currency
        {
            get { return currency; }
            set
            {
                if (currency == value)
                    return;
                currency = value;
                OnPropertyChanged("Currency");
            }
        }

        [DisplayName("Minimális érték")]
        [Required]
        public int MinValue
        {
            get { return minValue; }
            set
            {
                if (minValue == value)
                    return;
                minValue = value;
                OnPropertyChanged("MinValue");
            }
        }
    }
}
