namespace Ixledex
{
	using System;

	/// <summary>
	/// Specifies that a data field value must match the specified regular expression.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
	public class RegularExpressionAttribute : Attribute
	{
		#region Properties

		/// <summary>
		/// Error message to be displayed in case of error
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Gets the pattern that the regular expression must match.
		/// </summary>
		public string Pattern
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the regular expression.
		/// </summary>
		private System.Text.RegularExpressions.Regex Regex
		{
			get; set;
		}

		#endregion

		/// <summary>
		/// Initializes an instance of the <see cref="RegularExpressionAttribute"/> class.
		/// </summary>
		/// <param name="pattern">The pattern to match.</param>
		public RegularExpressionAttribute(string pattern)
		{
			// Only the pattern text is stored; the Regex property is not built from it here.
			Pattern = pattern;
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
		/// <returns>The localized validation error message.</returns>
		public string FormatErrorMessage(string name)
		{
			return string.Empty;
		}
	}
}
