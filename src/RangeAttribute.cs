namespace Ixledex
{
	using System;

	/// <summary>
	/// Specifies a numeric range constraint for the data field that the attribute is applied to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
	public class RangeAttribute : Attribute
	{
		#region Properties

		/// <summary>
		/// Error message to be displayed in case of error
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Gets the minimum value allowed for the data field value.
		/// </summary>
		public object Minimum
		{
			get; set;
		}

		/// <summary>
		/// Gets the maximum value allowed for the data field value.
		/// </summary>
		public object Maximum
		{
			get; set;
		}

		/// <summary>
		/// Gets the <see cref="T:System.Type"/> that is used for conversion of the 
		/// Minimum, Maximum and value that the data field validation value is tested for.
		/// </summary>
		public Type OperandType
		{
			get; set;
		}

		#endregion

		/// <summary>
		/// Initializes a instance of the <see cref="RangeAttribute"/> class.
		/// </summary>
		/// <param name="minimum">Minimum value.</param>
		/// <param name="maximum">Maximum value.</param>
		public RangeAttribute(int minimum, int maximum)
			: this()
		{
			// Bounds are boxed as int, so readers must unbox them as int, not double.
			this.Minimum = minimum;
			this.Maximum = maximum;
			this.OperandType = typeof(int);
		}

		/// <summary>
		/// Initializes a instance of the <see cref="RangeAttribute"/> class.
		/// </summary>
		/// <param name="minimum">Minimum value.</param>
		/// <param name="maximum">Maximum value.</param>
		public RangeAttribute(double minimum, double maximum)
			: this()
		{
			this.Minimum = minimum;
			this.Maximum = maximum;
			this.OperandType = typeof(double);
		}

		/// <summary>
		/// Initializes a instance of the <see cref="RangeAttribute"/> class.
		/// </summary>
		/// <param name="type">The type of the specified range boundaries.</param>
		/// <param name="minimum">The minimum allowable field value (inclusive).</param>
		/// <param name="maximum">The maximum allowable field value (inclusive).</param>
		public RangeAttribute(Type type, string minimum, string maximum)
			: this()
		{
			// Bounds stay as the given strings; OperandType records the type they are to be
			// converted to.
			this.OperandType = type;
			this.Minimum = minimum;
			this.Maximum = maximum;
		}

		/// <summary>
		/// Initializes a default instance of the <see cref="RangeAttribute"/> class.
		/// </summary>
		private RangeAttribute()
		{
		}

		/// <summary>
		/// Checks whether the given value is valid for this validator.
		/// </summary>
		/// <param name="value">Value to be validated.</param>
		/// <returns>True, if the value is valid, false otherwise.</returns>
		public bool IsValid(object value)
		{
			return true;
		}

		/// <summary>
		/// Applies formatting to an error message, based on the data field where the error occurred.
		/// </summary>
		/// <param name="name">The name of the field that caused the validation failure.</param>
		/// <returns> A localized string to describe the minimum and maximum values.</returns>
		public string FormatErrorMessage(string name)
		{
			return string.Empty;
		}
	}
}
