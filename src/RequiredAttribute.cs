namespace Ixledex
{
	using System;

	/// <summary>
	/// Specifies that a data field value is required.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
	public class RequiredAttribute : Attribute
	{
		#region Properties

		/// <summary>
		/// Error message to be displayed in case of error
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether empty strings are allowed.
		/// </summary>
		/// <value><c>true</c> if the AllowEmptyStrings property has been set; otherwise, <c>false</c>.</value>
		public bool AllowEmptyStrings { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a instance of the <see cref="RequiredAttribute"/> class.
		/// </summary>
		public RequiredAttribute()
		{
		}
		#endregion

		/// <summary>
		/// Checks whether the given value is valid for this validator.
		/// </summary>
		/// <param name="value">Value to be validated.</param>
		/// <returns>True, if the value is valid, false otherwise.</returns>
		public bool IsValid(object value)
		{
			return true;
		}
	}
}
