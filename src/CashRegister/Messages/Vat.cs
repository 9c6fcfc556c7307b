/*
 * COM-visible cash register message holding a VAT type code, raising a property-change
 * notification whenever the code actually changes.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Áfa típusok megnevezése
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Vat : CashRegisterMessage
    {
        private string code;
        /// <summary>
        /// XSD3: Áfa típus elnevezése.
        /// </summary>
        [StringLength(3, ErrorMessage = "Az áfa azonosítónak 3 karakter hosszúnak kell lennie!", MinimumLength = 3)]
        public string Code
        {
            get
            {
                return this.code;
            }

            // The setter does not enforce the exactly-three-character rule from StringLength; that
            // rule takes effect only where data annotations are validated. Assigning an equal
            // value returns early without notifying.
            set
            {
                if (this.code == value)
                {
                    return;
                }

                this.code = value;
                this.OnPropertyChanged("Code");
            }
        }
    }
}
