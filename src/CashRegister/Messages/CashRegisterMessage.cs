/*
 * Base class for the serializable cash register messages. On construction it copies each
 * property's DefaultValueAttribute value into that property through its setter. Any raised
 * property change is recorded in Changed. ValidateObject reads IsValid and then joins the
 * collected error messages into one string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [ComVisible(true)]
    public abstract class CashRegisterMessage : INotifyPropertyChanged
    {
        [Browsable(false)]
        [XmlIgnore]
        public virtual bool IsValid
        {
            get
            {
                // The base check empties the error list and always passes, so through it
                // ValidateObject returns true and an empty message string.
                errors.Clear();
                return true;
            }
        }

        /// <summary>
        /// Becomes true on the first OnPropertyChanged call, and nothing in this class sets it back
        /// to false.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        [ComVisible(false)]
        public bool Changed { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private readonly List<ValidationResult> errors = new List<ValidationResult>();

        protected CashRegisterMessage()
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(this))
            {
                var defaultValue = (DefaultValueAttribute)property.Attributes[typeof(DefaultValueAttribute)];
                if (defaultValue != null)
                {
                    // This runs before a derived constructor's body, so values a derived
                    // constructor assigns replace the attribute's value. Setters invoked here may
                    // already raise PropertyChanged and set Changed.
                    property.SetValue(this, defaultValue.Value);
                }
            }
        }

		public bool ValidateObject (out string validationErrors)
		{
			// IsValid is read before the list is walked, so the messages are the ones this check
			// left; an empty list yields an empty string.
			var isValid = this.IsValid;
			var errList = new List<string> ();
			foreach (var validationResult in errors) {
				errList.Add (validationResult.ErrorMessage);
			}
			validationErrors = String.Join ("\n", errList.ToArray ());
			return isValid;
		}


        protected virtual void OnPropertyChanged(string propertyName)
        {
            Changed = true;
            var handler = PropertyChanged;
            // Copying the handler to a local stops an unsubscribe on another thread, between the
            // null check and the call, from causing a null reference.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
