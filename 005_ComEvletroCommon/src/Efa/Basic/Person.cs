using System;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// This domain object models a person. 
	/// </summary>
	public class Person
	{
		/// <summary>
		/// Gets or sets the first name.
		/// </summary>
		/// <value>The first name.</value>
		public string FirstName { get; set; }

		/// <summary>
		/// Gets or sets the last name.
		/// </summary>
		/// <value>The last name.</value>
		public string LastName { get; set; }

		/// <summary>
		/// Gets or sets the birthdate.
		/// </summary>
		/// <value>The birthdate.</value>
		public DateTime Birthdate { get; set; }

		/// <summary>
		/// Gets or sets the gender.
		/// </summary>
		/// <value>The gender.</value>
		public Gender Gender { get; set; } = Gender.OTHER;
	}
}
